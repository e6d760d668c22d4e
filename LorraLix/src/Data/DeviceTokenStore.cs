using LorraLix.DataAccess;

namespace LorraLix.Data
{
	/// <summary>
	/// Saves the device token to the database
	/// </summary>
	internal class DeviceTokenStore : IDeviceTokenStore
	{
		IDataAccessor _dataAccessor;

		public DeviceTokenStore(IDataAccessor _dataAccessor)
		{
			this._dataAccessor = _dataAccessor;
		}

		/// <summary>
		/// Stores the device token in the database
		/// </summary>
		/// <param name="deviceToken"></param>
		/// <exception cref="Exception"></exception>
		public void StoreToken(string deviceToken)
		{
			try
			{
				//create the list of requests we need to run
				List<DataRequest> setDeviceTokenRequests =
				[
					// apply the setting value, if the setting value does NOT exist
					new DataRequest(
						query:
						@"
                            INSERT INTO zp_Settings (SettingName, SettingValue)
                            SELECT
                                'DEVICETOKEN',
                                $deviceToken
                            WHERE
                                NOT EXISTS
                                    (
                                        SELECT
                                            1
                                        FROM
                                            zp_Settings
                                        WHERE
                                            SettingName = 'DEVICETOKEN'
                                    )
                            ;",
						parameters: [
							new DataParameter() {
								// A value of exactly "NULL" is sent as a database null by the
								// processor.
								Key = "$deviceToken",
								Value = deviceToken
							}
						]
					),
					// apply the setting value, if the setting value does exist
					new DataRequest(
						query:
						@"
                            UPDATE
                                zp_Settings
                            SET
                                SettingValue = $deviceToken
                            WHERE
                                SettingName = 'DEVICETOKEN'
                            ;",
						parameters: [
							new DataParameter() {
								Key = "$deviceToken",
								Value = deviceToken
							}
						]
					)
				];

				//run the requests
				_dataAccessor.Execute(setDeviceTokenRequests);
			}
			catch
			{
				throw;
			}
		}
	}
}
