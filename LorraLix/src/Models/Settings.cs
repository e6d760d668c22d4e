/*
 * Immutable bundle of configuration values. The constructor takes each web service's endpoint and
 * namespace as separate strings and builds a Connection from them. The resulting main and status
 * connections can then be passed directly to ExternalAccessor.
 */
namespace LorraLix.Models
{
    public class Settings
    {
        public string DeviceToken { get; private set; }

        public DeviceDetails DeviceDetails { get; private set; }

        public Connection WebserviceConnection { get; private set; }

        public Connection StatusWebserviceConnection { get; private set; }

        public string VersionToken { get; private set; }

        public string TempFolderPath { get; private set; }

        public string WebsiteURL { get; private set; }

        public string WebsiteAccountURL { get; private set; }

        public string VersionNo { get; private set; }

        public string BuildType { get; private set; }

        public string EULA { get; private set; }

        /// <summary>
        /// Every value is stored as given, with no null or format checks. A bad endpoint therefore
        /// surfaces only later, when CreatePOSTRequest constructs its Uri.
        /// </summary>
        public Settings(string deviceToken, 
            string endPoint, string XMLNamespace, 
            string statusEndPoint, string statusXMLNamespace, 
            string versionToken, 
            DeviceDetails deviceDetails, 
            string tempFolderPath, 
            string websiteURL, 
            string websiteAccountURL,
            string versionNo, 
            string buildType, 
            string eula)
        {
            DeviceToken = deviceToken;
            // The Connection constructor takes the endpoint first and the namespace second;
            // swapping the two arguments compiles without error but breaks every request.
            WebserviceConnection = new Connection(endPoint, XMLNamespace);
            StatusWebserviceConnection = new Connection(statusEndPoint, statusXMLNamespace);
            VersionToken = versionToken;
            DeviceDetails = deviceDetails;
            TempFolderPath = tempFolderPath;
            WebsiteURL = websiteURL;
            WebsiteAccountURL = websiteAccountURL;
            VersionNo = versionNo;
            BuildType = buildType;
            EULA = eula;
        }
    }
}
