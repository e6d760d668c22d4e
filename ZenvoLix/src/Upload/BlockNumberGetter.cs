/*
 * Reads block progress for a transfer: the highest block number with a given status, and the
 * highest block number overall, which BlockProcessor treats as the block count. Both methods
 * return 0 when nothing usable comes back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload
{
    internal class BlockNumberGetter : IBlockNumberGetter
    {
        private readonly IDataAccessor _dataAccessor;

        public BlockNumberGetter(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Returns the highest matching number, not a count. Example: blocks 1, 2 and 4 Complete
        /// gives 4, so resuming from this value assumes blocks finish in order.
        /// </summary>
        public int GetBlockNumber(TransferDataModel transferData, string status)
        {
            string sql = @"
                SELECT
                    BlockNumber
                FROM
                    zp_Sync_Projects_Blocks
                WHERE
                    SyncID = $syncID
                    AND BlockStatus = $status
                ORDER BY
                    BlockNumber DESC
                LIMIT 1
                ;";

            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
                new DataParameter { Key = "$status", Value = status },
            ];

            try
            {
                DataSet data = _dataAccessor.Retrieve(new DataRequest(sql, parameters));
                // No DataSet, no table or no row all mean no matching block and give 0.
                if(data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                    return 0;

                if(Int32.TryParse(data.Tables[0].Rows[0]["BlockNumber"].ToString(), out int result))
                    return result;

                return 0;
            }
            catch
            {
                throw;
            }            
        }

        /// <summary>
        /// MAX over no rows still returns one row holding NULL. With no blocks stored, it is
        /// therefore the TryParse fallback, not the row check, that yields 0.
        /// </summary>
        public int GetTotalBlocks(TransferDataModel transferData)
        {
            string sql = @"
                SELECT
                    MAX(BlockNumber) AS TotalBlocks
                FROM
                    zp_Sync_Projects_Blocks
                WHERE
                    SyncID = $syncID
                ;";

            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            ];

            try
            {
                DataSet data = _dataAccessor.Retrieve(new DataRequest(sql, parameters));
                if(data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                    return 0;

                if(Int32.TryParse(data.Tables[0].Rows[0]["TotalBlocks"].ToString(), out int result))
                    return result;

                return 0;
            }
            catch
            {
                throw;
            }  
        }
    }
}
