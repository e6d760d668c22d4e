/*
 * Looks up one block row of a sync in zp_Sync_Projects_Blocks by status and packs it into a
 * BlockData. The query picks the lowest or highest matching block number, joins the block numbered
 * one lower to get its chain string, and adds the sync's highest block number as the total.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Shared;

/// <summary>
/// Represents an object that retrieves a Sync Project's block data.
/// </summary>
/// <param name="_dataAccessor">
/// Injected instance of database accessor.
/// </param>
internal class BlockDataRetriever(IDataAccessor _dataAccessor) : IBlockDataRetriever
{
    /// <inheritdoc/>
    public BlockData? GetBlockData(TransferDataModel transferData, string status, Ordering ordering)
    {
        // The LEFT JOIN keeps blocks with no predecessor row, such as block 1, and IFNULL gives
        // them 'NONE' as the previous chain. TotalBlocks is MAX over every block of the sync,
        // whatever its status: with blocks 1 to 5 and the status matching only 3 and 4, ascending
        // order gives block 3 with block 2's chain and a total of 5.
        string sql = @"
                SELECT
                    currBlocks.BlockNumber AS BlockNumber,
                    currBlocks.BlockChain AS BlockChain,
                    IFNULL(prevBlocks.BlockChain, 'NONE') AS PreviousBlockChain,
                    (
                        SELECT
                            MAX(BlockNumber)
                        FROM
                            zp_Sync_Projects_Blocks
                        WHERE
                            SyncID = $syncID
                    ) AS TotalBlocks
                FROM
                    zp_Sync_Projects_Blocks AS currBlocks
                    LEFT JOIN zp_Sync_Projects_Blocks AS prevBlocks
                        ON currBlocks.SyncID = prevBlocks.SyncID
                        AND currBlocks.BlockNumber - 1 = prevBlocks.BlockNumber
                WHERE
                    currBlocks.SyncID = $syncID
                    AND currBlocks.BlockStatus = $status
                ORDER BY
                    currBlocks.BlockNumber
                ";

        // DESC must go right after the ORDER BY column and before LIMIT is appended, so descending
        // order in the example above returns block 4.
        if (ordering == Ordering.Descending)
        {
            sql += " DESC ";
        }

        sql += "LIMIT 1;";

        List<DataParameter> parameters =
        [
            new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            new DataParameter { Key = "$status", Value = status }
        ];

        try
        {
            DataSet? dataSet = _dataAccessor.Retrieve(new DataRequest(sql, parameters, null), "");
            // When no block has the status, the method returns null rather than throwing.
            if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            // A numeric column that cannot be read as an int throws a FormatException that names
            // the column.
            if (!int.TryParse(dataSet.Tables[0].Rows[0]["BlockNumber"].ToString(), out int blockNumber))
            {
                throw new FormatException("BlockNumber");
            }

            if (!int.TryParse(dataSet.Tables[0].Rows[0]["TotalBlocks"].ToString(), out int totalBlocks))
            {
                throw new FormatException("TotalBlocks");
            }

            string? blockChain = dataSet.Tables[0].Rows[0]["BlockChain"].ToString();
            if (blockChain == null)
            {
                return null;
            }

            string? previousBlockChain = dataSet.Tables[0].Rows[0]["PreviousBlockChain"].ToString();
            if (previousBlockChain == null)
            {
                return null;
            }

            return new BlockData(blockNumber, blockChain, previousBlockChain, totalBlocks);
        }
        catch
        {
            throw;
        }
    }
}
