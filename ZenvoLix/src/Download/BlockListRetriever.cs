using ZenvoLix.Transfer.Models;
using LorraLix.Encryption;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for retrieving and decrypting a list of blocks for a project transfer.
    /// </summary>
    internal class BlockListRetriever : IBlockListRetriever
    {
        IExternalAccessor externalAccessor;
        IEncryption encryption;

        /// <param name="_externalAccess">Object responsible for making HTTP requests.</param>
        /// <param name="_encryption">Object responsible encrypted data.</param>
        public BlockListRetriever(
            IExternalAccessor _externalAccess,
            IEncryption _encryption
        )
        {
            externalAccessor = _externalAccess;
            encryption = _encryption;
        }

        /// <summary>
        /// Make a 'GetDownloadList' request to the web server, and decrypt the results.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <returns>List of the project transfer's blocks.</returns>
        public string Retrieve(TransferDataModel transferData)
        {
            try
            {
                Dictionary<string, string> queryParams = new()
                {
                    { "versionToken", transferData.Settings.VersionToken },
                    { "userDeviceToken", transferData.ProjectUserToken },
                    { "deviceID", transferData.Settings.DeviceToken },
                    { "transferToken", transferData.TransferToken },
                };

                string dataBlockList = externalAccessor.MakeRequest("GetDownloadList", queryParams, transferData.Settings.WebserviceConnection);

                // The transfer token is set as the key on the shared encryption object before
                // decrypting. Any later use of that object will still have this key set.
                encryption.SetEncryptionKey(transferData.TransferToken);

                return encryption.Decrypt(dataBlockList);
            }
            catch
            {
                throw;
            }
        }
    }
}
