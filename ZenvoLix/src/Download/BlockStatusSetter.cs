/*
 * Writes a status and a UTC modify time to a transfer block's row using one parameterised UPDATE
 * run through the data accessor. BlockProcessor calls it with "DOWNLOADED" once a block is
 * confirmed in the file.
 */
using System;
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Download
{
    internal class BlockStatusSetter : IBlockStatusSetter
    {
        private IDataAccessor dataAccessor;

        public BlockStatusSetter(
            IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        public void SetStatus(TransferDataModel transferData, int blockNumber, string status)
        {
            // Matching on SyncID as well as BlockNumber limits the update to this sync's rows for
            // that number; if several rows match, all are changed and none match means nothing is
            // updated.
            var query = @"
                UPDATE
                    zp_Sync_Projects_Blocks
                SET
                    BlockStatus = $status,
                    ModifyDate = $modifyDate
                WHERE
                    BlockNumber = $blockNumber
                    AND SyncID = $syncID
                ";

            List<DataParameter>  parameters =
            [
                new()
                {
                    Key = "$status",
                    Value = status
                },

                new()
                {
                    Key = "$blockNumber",
                    Value = blockNumber.ToString()
                },

                new()
                {
                    Key = "$syncID",
                    Value = transferData.SyncID
                },
                
                new()
                {
                    Key = "$modifyDate",
                    Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                }
            ];

            try
            {
                dataAccessor.Execute([new DataRequest(query, parameters, null)], String.Empty);
            }
            catch
            {
                throw;
            }

        }
    }
}
