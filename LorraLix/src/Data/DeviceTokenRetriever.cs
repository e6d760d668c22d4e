using System.Data;
using LorraLix.Data.Models;
using LorraLix.DataAccess;

namespace LorraLix.Data
{
	/// <summary>
	/// Retrieves device and token data
	/// </summary>
	internal class DeviceTokenRetriever : IDeviceTokenRetriever
	{
		IDataAccessor _dataAccessor;

		public DeviceTokenRetriever(IDataAccessor _dataAccessor)
		{
			this._dataAccessor = _dataAccessor;
		}

		/// <summary>
		/// Retrieves the device's stored token and encryption keys.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public DeviceTokenModel RetrieveDeviceToken()
		{
			try
			{
				//define the query to return the settings
				string query = @"
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    WHERE
                        SettingName = 'DEVICETOKEN'
                    UNION
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    WHERE
                        SettingName = 'INSTALLVNO'
                    UNION
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    WHERE
                        SettingName = 'PACKAGEVNO'
                    ;";

				//run the query
				var deviceTokenData = _dataAccessor.Retrieve(new DataRequest(query));

				//check the returning data
				if (deviceTokenData == null || deviceTokenData.Tables.Count == 0)
				{
					//default to this device not being registered for connect
					return new DeviceTokenModel(
						string.Empty,
						string.Empty
					);
				}

				//store different data values we need to return 
				//to the token and encryption storage model
				string deviceToken = string.Empty;
				string installVNo = string.Empty;
				string packageVNo = string.Empty;

				//loop through the setting rows and store settings we need
				foreach (DataRow row in deviceTokenData.Tables[0].Rows)
				{
					// Only the three names in the query are matched. Comparison is case-sensitive,
					// so they must be stored in upper case.
					string settingName = row["SettingName"].ToString() ?? string.Empty;

					switch (settingName)
					{
						case "DEVICETOKEN":
							deviceToken = row["SettingValue"].ToString() ?? string.Empty;
							break;
						case "INSTALLVNO":
							installVNo = row["SettingValue"].ToString() ?? string.Empty;
							break;
						case "PACKAGEVNO":
							packageVNo = row["SettingValue"].ToString() ?? string.Empty;
							break;
						default:
							break;
					}
				}

				// The key is the install and package version numbers joined by '#', for example
				// "3#7". With no rows at all it is just "#".
				return new DeviceTokenModel(
					deviceToken, 
					installVNo + "#" + packageVNo
				);
			}
			catch
			{
				throw;
			}
		}
	}
}
