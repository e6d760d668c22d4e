using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Sets BlockStatus and ModifyDate on zp_Sync_Projects_Blocks rows of one sync, chosen either by
/// block chain or by block number.
/// </summary>
internal class BlockStatusUpdater : IBlockStatusUpdater
{
    private readonly IDataAccessor _dataAccessor;

    public BlockStatusUpdater(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Update the block status for the block data in the manifest
    /// </summary>
    /// <param name="transferData">The transfer data</param>
    /// <param name="blockData">The block data to update - this is blockchains</param>
    /// <param name="status">The status to set the block to</param>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void UpdateStatus(TransferDataModel transferData, List<string> blockData, string status)
    {
        ArgumentNullException.ThrowIfNull(blockData);

        List<DataRequest> transactionList = new List<DataRequest>();

        string strSQL = @"
                UPDATE
                    zp_Sync_Projects_Blocks
                SET
                    BlockStatus = $status,
                    ModifyDate = $modifyDate
                WHERE
                    SyncID = $syncID
                    AND BlockChain = $blockChain
                ;";
        // One timestamp is taken before the loop, so every block updated in this call gets the
        // same ModifyDate.
        string updatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

        // An empty list still reaches Execute, with no requests in it.
        foreach (string chain in blockData)
        {
            List<DataParameter> args = [
                new DataParameter
                {
                    Key = "$syncID",
                    Value = transferData.SyncID
                },
                new DataParameter
                {
                    Key = "$blockChain",
                    Value = chain
                },
                new DataParameter
                {
                    Key = "$status",
                    Value = status
                },
                new DataParameter
                {
                    Key = "$modifyDate",
                    Value = updatedDate
                },
            ];

            // One request per chain, all sent together as a single list to the data accessor.
            transactionList.Add(new DataRequest(strSQL, args));
        }

        try
        {
            _dataAccessor.Execute(transactionList);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Update the status for a block on the block data
    /// </summary>
    /// <param name="transferData">The transfer data</param>
    /// <param name="blockNumber">The block number</param>
    /// <param name="status">The status to set the block to</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void UpdateStatus(TransferDataModel transferData, int blockNumber, string status)
    {
        string strSQL = @"
                UPDATE
                    zp_Sync_Projects_Blocks
                SET
                    BlockStatus = $status,
                    ModifyDate = $modifyDate
                WHERE
                    SyncID = $syncID
                    AND BlockNumber = $blockNumber
                ;";

        // The block number goes in as text, like every other parameter value in this file.
        List<DataParameter> args = [
            new DataParameter
            {
                Key = "$syncID",
                Value = transferData.SyncID
            },
            new DataParameter
            {
                Key = "$blockNumber",
                Value = blockNumber.ToString()
            },
            new DataParameter
            {
                Key = "$status",
                Value = status
            },
            new DataParameter
            {
                Key = "$modifyDate",
                Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
            }
        ];

        try
        {
            _dataAccessor.Execute([new DataRequest(strSQL, args)]);
        }
        catch
        {
            throw;
        }
    }
}
