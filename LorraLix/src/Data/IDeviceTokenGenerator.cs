namespace LorraLix.Data
{
    /// <summary>
    /// Generating also stores the token, so a call has a side effect beyond its return value.
    /// </summary>
    public interface IDeviceTokenGenerator
    {
        /// <summary>
        /// Generates a device token and stores it.
        /// </summary>
        /// <returns> The device token </returns>
        string GenerateToken();
    }
}
