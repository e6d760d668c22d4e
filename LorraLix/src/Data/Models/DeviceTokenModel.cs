namespace LorraLix.Data.Models
{
	/// <summary>
	/// Model to store the device token and encryption key
	/// </summary>
	internal class DeviceTokenModel
	{
		public DeviceTokenModel(string _deviceToken, string _encryptionKey)
		{
			DeviceToken = _deviceToken;
			EncryptionKey = _encryptionKey;
		}

		public string DeviceToken { get; private set; }
		public string EncryptionKey { get; private set; }
	}
}
