/*
 * Collects the device's name, model and OS through WMI, falling back to "UNKNOWN" for all three if
 * the query fails or finds nothing.
 */
using System.Management;
using LorraLix.Models;
using LorraLix.Data;
using System.Linq;

namespace LorraLix.Platforms.Windows
{
    public class GetDeviceDetails : IGetDeviceDetails
    {
        public DeviceDetails GetDetails()
        {
            var deviceName = "UNKNOWN";
            var deviceModel = "UNKNOWN";
            var deviceOS = "UNKNOWN";

            try
            {
                using (var searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_ComputerSystem")))
                {
                    // Each iteration overwrites the values, so the last object wins. Name and OS
                    // come from Environment and are set only if the query returns at least one
                    // object.
                    foreach (var process in searcher.Get().Cast<ManagementObject>())
                    {
                        process.Get();

                        deviceName = System.Environment.MachineName;
                        // Produces text such as "Model (Manufacturer)" from the two WMI
                        // properties.
                        deviceModel = string.Format("{0} ({1})", process["Model"], process["Manufacturer"]);
                        deviceOS = System.Environment.OSVersion.VersionString;
                    }
                }
            }
            catch {}

            var deviceType = "Desktop";

            return new DeviceDetails(deviceName, deviceModel, deviceOS, deviceType);
        }
    }
}
