using ZenvoLix.Transfer.Models;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Download a block of data for a project transfer.
    /// </summary>
    internal class BlockDownloader : IBlockDownloader
    {
        IExternalAccessor externalAccessor;

        /// <param name="_externalAccess">Object responsible for making HTTP requests.</param>
        public BlockDownloader(IExternalAccessor _externalAccess)
        {
            externalAccessor = _externalAccess;
        }

        /// <summary>
        /// Make a 'GetBlockData' request to the web server to retrieve all contents for a block for the transfer, and address it with the transfer's <see cref="LorraLix.Models.SyncModel.SyncItemModel">sync item</see>.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="blockNumber">Which block number we are processing.</param>
        /// <returns> The encrypted data for the block of the transfer.</returns>
        public string Download(TransferDataModel transferData, int blockNumber)
        {
            try
            {
                // Same identifying parameters as GetDownloadList, plus the block number to fetch.
                Dictionary<string, string> queryParams = new()
                {
                    { "versionToken", transferData.Settings.VersionToken },
                    { "userDeviceToken", transferData.ProjectUserToken },
                    { "deviceID", transferData.Settings.DeviceToken },
                    { "transferToken", transferData.TransferToken },
                    { "blockNumber", blockNumber.ToString() },
                };

                // The reply is returned undecrypted, so the caller must decrypt it.
                return externalAccessor.MakeRequest("GetBlockData", queryParams, transferData.Settings.WebserviceConnection);
            }
            catch
            {
                throw;
            }
        }
    }
}
