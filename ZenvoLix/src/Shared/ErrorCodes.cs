/*
 * Holds the transfer error codes as string constants, grouped into clearing, version and user,
 * connection, forced stop, download, unknown and upload.
 */
namespace ZenvoLix.Transfer.Shared
{
    internal static class ErrorCodes
    {
        internal const string ClearError = "ERROR_CLEAR";

        internal const string VersionOutOfDate = "INVALID_VERSION";
        internal const string InvalidUser = "INVALID_USER";

        /// <summary>
        /// The stored value is SERVER_STATUS, not a name derived from ConnectionFailure, so code
        /// that matches on strings must use this exact value.
        /// </summary>
        internal const string ConnectionFailure = "SERVER_STATUS";
        internal const string Maintenance = "CONN_MAINT";
        internal const string ServerUnavailable = "CONN_UNAVAILABLE";

        internal const string ForceStop = "FORCE_STOP";
        internal const string ForceStopPermanent = "FORCE_STOP_PERMANENT";

        internal const string NotEnoughStorage = "DOWN_STORAGE";
        internal const string BlockValidationFailure = "DOWN_HASH_MISMATCH";
        internal const string DownloadFileInvalid = "DOWN_FILE_INVALID";

        internal const string UnknownError = "ERROR_UNKNOWN";

        internal const string BlockUploadFailure = "BLOCK_UPLOAD_FAIL";
        internal const string UploadFileInUse = "UPLOAD_FILE_IN_USE";
    }
}
