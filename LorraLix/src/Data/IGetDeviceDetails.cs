using LorraLix.Models;

namespace LorraLix.Data
{
    /// <summary>
    /// Supplies details describing the current device.
    /// </summary>
    public interface IGetDeviceDetails
    {
        /// <summary>
        /// Retrieves the device details.
        /// </summary>
        /// <returns> The device details </returns>
        DeviceDetails GetDetails();
    }
}
