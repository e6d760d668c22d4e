/*
 * Sends the locally collected realtime data to the "SyncRealtimeData" web service call and returns
 * the server's reply as bytes. Device and version details from the settings are sent along with
 * the data. The local bytes are Base64 encoded on the way out, and the reply is Base64 decoded on
 * the way back. Any failure is logged, except Pelmerex exceptions, and then rethrown.
 */
using LorraLix.Exceptions;
using LorraLix.ExternalAccess;
using LorraLix.Logging;
using LorraLix.Models;

namespace GalroRel.RealtimeSync
{
    internal class ExternalDataRetriever : IExternalDataRetriever
    {
        private readonly IExternalAccessor _externalAccess;
        private readonly ILogger _logger;

        public ExternalDataRetriever(
            IExternalAccessor _externalAccess,
            ILogger _logger
        ) {
            this._externalAccess = _externalAccess;
            this._logger = _logger;
        }

        public byte[] RetrieveExternalData(byte[] localData, Settings settings) {
            try {
                ArgumentNullException.ThrowIfNull(localData, nameof(localData));

                // Each key is a URL token name that the external accessor substitutes; localData
                // travels as Base64 text under "realtimeData".
                Dictionary<string, string> urlTokens = new Dictionary<string, string>() {
                    { "versionToken", settings.VersionToken },
                    { "deviceID", settings.DeviceToken },
                    { "deviceName", settings.DeviceDetails.DeviceName },
                    { "deviceModel", settings.DeviceDetails.DeviceModel },
                    { "deviceOS", settings.DeviceDetails.DeviceOS },
                    { "deviceType", settings.DeviceDetails.DeviceType },
                    { "realtimeData", Convert.ToBase64String(localData) }
                };

                // If settings is null, an exception is thrown here, and it is logged and rethrown
                // like any other failure.
                string base64ExternalData = this._externalAccess.MakeRequest("SyncRealtimeData", urlTokens, settings.WebserviceConnection);
                // An empty reply returns null rather than an empty array, so callers must check
                // for null before reading the result.
                if (base64ExternalData.Length == 0) return null;

                // A reply that is not valid Base64 throws FormatException, which goes through the
                // same catch block.
                return Convert.FromBase64String(base64ExternalData);
            }
            catch (Exception e) {
                try {
                    // Pelmerex exceptions skip this log line; a failing logger must not hide the
                    // original exception, which is always rethrown.
                    if (!PelmerexExceptionChecker.IsPelmerexException(e)) this._logger.Log("Error: Realtime data. Unable to retrieve external data.");
                } catch { }
                throw;
            }
        }
    }
}
