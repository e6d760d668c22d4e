using LorraLix.DataAccess;
using System.Data;

namespace LorraLix.Data
{
	/// <summary>
	/// Loads the global settings used throughout the Pelmerex host app.
	/// Settings data is stored into the device's database.
	/// </summary>
	internal class SettingsLoader : ISettingsLoader
	{
		IGetDeviceDetails _getDeviceDetails;
		IDataAccessor _dataAccessor;
		IDeviceTokenGenerator _deviceTokenGenerator;

		public SettingsLoader(
			IGetDeviceDetails _getDeviceDetails,
			IDataAccessor _dataAccessor,
			IDeviceTokenGenerator _deviceTokenGenerator)
		{
			this._getDeviceDetails = _getDeviceDetails;
			this._dataAccessor = _dataAccessor;
			this._deviceTokenGenerator = _deviceTokenGenerator;
		}
		/// <summary>
		/// Loads the settings and adds them to the Settings model
		/// </summary>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public LorraLix.Models.Settings LoadSettings()
		{
			try
			{
				//setup default values for the settings;
				string endpoint = "";
				string xmlns = "";
				string statusEndpoint = "";
				string statusXmlns = "";
				string vtoken = "";
				string website = "";
				string websiteAccount = "";
				string vno = "";
				string buildType = "";
				string eulaReplyVersion = string.Empty;

				//define the query to return the settings
				string query = @"
                    SELECT
                        SettingName,
                        SettingValue
                    FROM
                        zp_Settings
                    ;";

				//run the query
				DataSet? settingsData = _dataAccessor.Retrieve(new DataRequest(query));

				//check the returning data
				if (settingsData == null || settingsData.Tables.Count == 0)
				{
					// Unlike the token retriever, a missing settings table is treated as an error
					// here rather than falling back to defaults.
					throw new InvalidDataException("No settings data found.");
				}

				//loop through the setting rows and store settings we need
				foreach (DataRow row in settingsData.Tables[0].Rows)
				{
					string? name = row["SettingName"].ToString();
					if (name == null) { continue; }

					string? value = row["SettingValue"].ToString();
					if (value == null) { continue; }

					// Matching ignores case here, and unknown names are ignored. If a name occurs
					// more than once, the last row read wins.
					switch (name.ToUpper())
					{
						case "ENDPOINT":
							endpoint = value;
							break;
						case "XMLNS":
							xmlns = value;
							break;
						case "STATUSENDPOINT":
							statusEndpoint = value;
							break;
						case "STATUSXMLNS":
							statusXmlns = value;
							break;
						case "VTOKEN":
							vtoken = value;
							break;
						case "WEBSITE":
							website = row["SettingValue"].ToString() ?? string.Empty;
							break;
						case "WEBSITE_ACCOUNT":
							websiteAccount = row["SettingValue"].ToString() ?? string.Empty;
							break;
						case "VNO":
							vno = row["SettingValue"].ToString() ?? string.Empty;
							break;
						case "BUILDTYPE":
							buildType = row["SettingValue"].ToString() ?? string.Empty;
							break;
						case "EULA":
							eulaReplyVersion = row["SettingValue"].ToString() ?? string.Empty;
							break;
						default:
							break;
					}
				}

				string tempFolderPath = "";
				// buildType is appended to the folder name, for example "PelmerexDEBUG" gives
				// LocalApplicationData\PelmerexDEBUG\PelmerexTemp. An empty buildType gives plain
				// "Pelmerex".
				tempFolderPath = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					"Pelmerex" + buildType,
					"PelmerexTemp"
				);

				//return a new settings model with the above settings
				return new (
					_deviceTokenGenerator.GenerateToken(),
					endpoint,
					xmlns,
					statusEndpoint,
					statusXmlns,
					vtoken,
					_getDeviceDetails.GetDetails(),
					tempFolderPath,
					website,
					websiteAccount,
					vno,
					buildType,
					eulaReplyVersion
				);
			}
			catch
			{
				throw;
			}
		}
	}
}
