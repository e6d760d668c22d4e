/*
 * Tells the server, through the "CompleteRealtimeSync" call, that the sync identified by timeKey
 * is finished, and reports the outcome as a bool instead of an exception.
 */
using LorraLix.ExternalAccess;
using LorraLix.Models;

namespace GalroRel.RealtimeSync
{
    internal class ExternalSyncTimeUpdater : IExternalSyncTimeUpdater
    {
        private readonly IExternalAccessor _externalAccess;

        public ExternalSyncTimeUpdater(
            IExternalAccessor _externalAccess
        ) {
            this._externalAccess = _externalAccess;
        }

        public bool Update(string timeKey, Settings settings) {
            try {
                Dictionary<string, string> urlTokens = new Dictionary<string, string>() {
                    { "versionToken", settings.VersionToken },
                    { "deviceID", settings.DeviceToken },
                    { "realtimeToken", timeKey }
                };

                // The response is ignored; success means only that MakeRequest returned without
                // throwing.
                this._externalAccess.MakeRequest("CompleteRealtimeSync", urlTokens, settings.WebserviceConnection);
            }
            catch {
                // Any exception, including one from a null settings object, becomes false and is
                // not logged here.
                return false;
            }

            return true;
        }
    }
}
