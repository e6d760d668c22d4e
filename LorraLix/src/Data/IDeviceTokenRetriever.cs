using LorraLix.Data.Models;

namespace LorraLix.Data
{
    /// <summary>
    /// Reads back a token stored earlier rather than making a new one.
    /// </summary>
    internal interface IDeviceTokenRetriever
    {
        /// <summary>
        /// Retrieves an already generated device token
        /// </summary>
        /// <returns> The token as a <see cref="DeviceTokenModel"/> </returns>
        DeviceTokenModel RetrieveDeviceToken();
    }
}
