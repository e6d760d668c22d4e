/*
 * Asks the web service for a transfer's download size with a "GetDownloadSize" request. The
 * request carries the version, user-device, device and transfer tokens. The reply text is parsed
 * as a long, and any reply that doesn't parse gives -1.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.Download
{
    internal class StorageRequired : IStorageRequired
    {
        private IExternalAccessor externalAccess;

        public StorageRequired(
            IExternalAccessor _externalAccess)
        {
            externalAccess = _externalAccess;
        }

        public long TotalStorage(TransferDataModel transferData)
        {
            try
            {
                var parameters = new Dictionary<string, string>
                {
                    { "versionToken", transferData.Settings.VersionToken },
                    { "userDeviceToken", transferData.ProjectUserToken },
                    { "deviceID", transferData.Settings.DeviceToken },
                    { "transferToken", transferData.TransferToken }
                };

                var totalStorage = externalAccess.MakeRequest("GetDownloadSize", parameters, transferData.Settings.WebserviceConnection);

                // A reply of "1048576" returns 1048576; null, empty, decimal or out-of-range text
                // falls through to -1.
                if (long.TryParse(totalStorage, out var total))
                {
                    return total;
                }

                return -1;
            }
            catch
            {
                throw;
            }
        }
    }
}
