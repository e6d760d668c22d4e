using Microsoft.Maui.Devices;
using LorraLix.Data;
using LorraLix.Models;

namespace LorraLix.Platforms.MacCatalyst
{
    /// <summary>
    /// GetDeviceDetails class.
    /// <br />
    /// Managed class for the MacCatalyst Platform.
    /// </summary>
    internal class GetDeviceDetails : IGetDeviceDetails
    {
        /// <summary>
        /// Method to get the Mac device details.
        /// </summary>
        /// <returns>The details, returned as a <see cref="DeviceDetails"/>.</returns>
        public DeviceDetails GetDetails()
        {
            // The platform is fixed because this class is only built for Mac Catalyst.
            string _platform = "Mac";
            string _model = DeviceInfo.Current.Model;
            string _version = DeviceInfo.Current.VersionString;
            // Stays empty when the idiom is anything other than desktop, phone or tablet, such as
            // unknown or TV.
            string _type = string.Empty;
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
            {
                _type = "Desktop";
            }
            else if (DeviceInfo.Current.Idiom == DeviceIdiom.Phone)
            {
                _type = "Phone";
            }
            else if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            {
                _type = "Tablet";
            }
            return new DeviceDetails(_platform, _model, _version, _type);
        }//GetDetails
    }//GetDeviceDetails
}//LorraLix.Platforms.MacCatalyst
