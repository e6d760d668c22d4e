/*
 * Reports whether every block of a sync has reached "DOWNLOADED". It queries the IDs of blocks in
 * any other status and returns true only when that result table has no rows. A null result, or one
 * with no tables, yields false.
 */
using System;
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Download
{
    internal class BlockStatusChecker : IBlockStatusChecker
    {
        private IDataAccessor dataAccessor;

        public BlockStatusChecker(
            IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        public bool Check(TransferDataModel transferData)
        {
            string query = @"
                SELECT
                    BlockID
                FROM
                    zp_Sync_Projects_Blocks
                WHERE
                    SyncID = $syncID
                    AND BlockStatus <> 'DOWNLOADED'
                ;";

            // The sync ID goes in as a named parameter rather than being spliced into the SQL
            // text.
            List<DataParameter> parameters =
            [
                new()
                {
                    Key = "$syncID",
                    Value = transferData.SyncID
                }
            ];

            try
            {
                var data = dataAccessor.Retrieve(new DataRequest(query, parameters, null), String.Empty);

                if (data == null || data.Tables.Count == 0)
                {
                    return false;
                }

                // Zero rows means no block is left in another status; this is also true when the
                // sync has no block rows at all.
                if (data.Tables[0].Rows.Count == 0)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                throw;
            }
        }
    }
}
