/*
 * Records one block's chain value for a transfer as a Pending row. Nothing is written when a row
 * for that SyncID and block number already exists, so repeated calls keep the first value.
 */
using System;
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload
{
    internal class BlockChainStore : IBlockChainStore
    {
        private readonly IDataAccessor _dataAccessor;

        public BlockChainStore(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public void StoreBlockChain(TransferDataModel transferData, string blockIndex, string blockChain)
        {
            // INSERT ... SELECT guarded by NOT EXISTS inserts at most one row per block. Storing
            // the same block again with a different chain leaves the old chain in place.
            string sql = @"
                INSERT INTO zp_Sync_Projects_Blocks (SyncID, BlockNumber, BlockChain, BlockStatus, CreateDate, ModifyDate)
                SELECT
                    $syncID,
                    $blockIndex,
                    $blockChain,
                    'Pending',
                    $createDate,
                    $createDate
                WHERE
                    NOT EXISTS
                        (
                            SELECT
                            1
                        FROM
                            zp_Sync_Projects_Blocks
                        WHERE
                            SyncID = $syncID
                            AND BlockNumber = $blockIndex
                        )
                ;";

            // Both date columns receive the same local-time text with millisecond precision.
            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
                new DataParameter { Key = "$blockIndex", Value = blockIndex },
                new DataParameter { Key = "$blockChain", Value = blockChain },
                new DataParameter { Key = "$createDate", Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            ];

            try
            {
                _dataAccessor.Execute([new DataRequest(sql, parameters)]);
            }
            catch
            {
                throw;
            }
        }
    }
}
