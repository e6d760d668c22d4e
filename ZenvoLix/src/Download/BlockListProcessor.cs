using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;
using LorraLix.DataProcessing;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for gathering block details of a project transfer.
    /// </summary>
    internal class BlockListProcessor : IBlockListProcessor
    {
        IBlockListRetriever blockListRetriever;
        IDataAccessor dataAccessor;
        IStringToDataSet stringToDataSet;

        /// <param name="_blockListRetriever">Object responsible for retrieving and decrypting a list of blocks for a project transfer.</param>
        /// <param name="_dataAccessor">Object responsible for accessing the program's local data.</param>
        /// <param name="_stringToDataSet">Object responsible for converting <see cref="string">strings</see> to <see cref="DataSet">DataSets</see>.</param>
        public BlockListProcessor(
            IBlockListRetriever _blockListRetriever,
            IDataAccessor _dataAccessor,
            IStringToDataSet _stringToDataSet
        )
        {
            blockListRetriever = _blockListRetriever;
            dataAccessor = _dataAccessor;
            stringToDataSet = _stringToDataSet;
        }

        /// <summary>
        /// Gather the list of "blocks" for the current project transfer in its <see cref="LorraLix.Models.SyncModel.TransferType">transfer type</see>.
        /// NOTE: These blocks are related to bundling files together on the web server related to the download, to make the downloading process easier for us.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <returns>True: The process of retrieving and saving the blocks has been successful. False: No blocks for the project transfer.</returns>
        /// <exception cref="LorraLix.Exceptions.PelmerexException">The process of retrieving and saving the blocks for the project transfer was incomplete.</exception>
        public bool Process(TransferDataModel transferData)
        {
            try
            {
                // Retrieve the transfer blocks list.
                string dataBlockList = blockListRetriever.Retrieve(transferData);

                // Convert to data tables.
                DataSet dsBlockList = stringToDataSet.Convert(dataBlockList);

                // If there are no records, stop here.
                if (dsBlockList.Tables.Count == 0 || dsBlockList.Tables[0].Rows.Count == 0)
                {
                    return false;
                }

                // Selecting from zp_Sync_Projects inserts nothing when no sync row with this
                // SyncID exists, and this does not raise an error.
                string queryInsertBlock =
                """
                    INSERT INTO zp_Sync_Projects_Blocks (SyncID, BlockNumber, BlockChain, BlockStatus, CreateDate, ModifyDate)
                    SELECT
                        SyncID,
                        $blockNumber,
                        $blockChain,
                        'WAITING_TO_DOWNLOAD',
                        $createDate,
                        $createDate
                    FROM
                        zp_Sync_Projects
                    WHERE
                        SyncID = $syncID
                    ;
                """;

                // Add each record that was retrieved for local use.
                List<DataRequest> queryList = [];
                // Block numbers are assigned 1, 2, 3... in the order the rows arrive. Any number
                // the server may send is ignored.
                int blockNumber = 1;
                foreach (DataRow row in dsBlockList.Tables[0].Rows)
                {
                    // ToString on a DBNull gives "", not null, so an empty BlockChain is still
                    // stored.
                    string blockChain = row["BlockChain"].ToString()!;

                    if (blockChain is null)
                    {
                        // Returning here skips Execute, so the blocks gathered so far are not
                        // saved.
                        return false;
                    }

                    List<DataParameter> queryParams =
                    [
                        new() { Key = "$blockNumber", Value = blockNumber.ToString() },
                        new() { Key = "$blockChain", Value = blockChain },
                        new() { Key = "$syncID", Value = transferData.SyncID },
                        new() { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                    ];

                    queryList.Add(new(queryInsertBlock, queryParams));

                    blockNumber++;
                }

                // All the inserts are sent together in a single Execute call.
                dataAccessor.Execute(queryList, "");

                return true;
            }
            catch
            {
                throw;
            }
        }
    }
}
