using LorraLix.Data.Models;

namespace LorraLix.Data
{
    /// <summary>
    /// Store a device token.
    /// </summary>
    internal interface IDeviceTokenStore
    {
        /// <summary>
        /// Stores a generated device token.
        /// </summary>
        void StoreToken(string deviceToken);
    }
}
