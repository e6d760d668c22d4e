/*
 * Immutable record of a device's name, model, OS and type. On Windows, any of the first three may
 * be the literal text "UNKNOWN".
 */
namespace LorraLix.Models
{
    public class DeviceDetails
    {
        public string DeviceName { get; private set; }

        public string DeviceModel { get; private set; }

        public string DeviceOS { get; private set; }

        public string DeviceType { get; private set; }

        public DeviceDetails(string deviceName, string deviceModel, string deviceOS, string deviceType)
        {
            this.DeviceName = deviceName;
            this.DeviceModel = deviceModel;
            this.DeviceOS = deviceOS;
            this.DeviceType = deviceType;
        }
    }
}
