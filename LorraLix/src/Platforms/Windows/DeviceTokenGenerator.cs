/*
 * Returns a stable device identifier. GenerateToken reads the stored encrypted token, sets the
 * encryption key from the same record, and then decrypts the token. If nothing is stored, or the
 * decrypted text is not a GUID, GenerateNewToken builds an identifier instead. It hashes WMI
 * hardware serials with MD5, then encrypts and stores the result. SetEncryptionKey must run before
 * any Decrypt or Encrypt call, which is why it comes first.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using LorraLix.Data;
using LorraLix.Encryption;

namespace LorraLix.Platforms.Windows
{
    class DeviceTokenGenerator : IDeviceTokenGenerator
    {
        IDeviceTokenRetriever deviceTokenRetriever;
        IDeviceTokenStore deviceTokenStore;
        IEncryption encryption;

        public DeviceTokenGenerator(IDeviceTokenRetriever _deviceTokenRetriever, IDeviceTokenStore _deviceTokenStore, IEncryption _encryption)
        {
            this.deviceTokenRetriever = _deviceTokenRetriever;
            this.deviceTokenStore = _deviceTokenStore;
            this.encryption = _encryption;
        }

        public string GenerateToken()
        {
            try
            {
                var dtm = deviceTokenRetriever.RetrieveDeviceToken();
                encryption.SetEncryptionKey(dtm.EncryptionKey);

                if (dtm.DeviceToken == string.Empty)
                {
                    return GenerateNewToken();
                }
                else
                {
                    var decrypted = encryption.Decrypt(dtm.DeviceToken);
                    // A 32-hex-digit MD5 string is accepted by Guid.TryParse in its "N" form. A
                    // token written by GenerateNewToken is therefore returned as is on later
                    // calls.
                    if (Guid.TryParse(decrypted, out Guid guid))
                        return decrypted;
                    else
                        return GenerateNewToken();
                }
            }
            catch
            {
                throw;
            }
        }

        private string GenerateNewToken()
        {
            try
            {
                var _deviceToken = "";

                // Serials are concatenated in a fixed order: baseboard, BIOS, processor, OS.
                // Changing the queries or their order changes the hash, and so the identifier, of
                // any device without a stored token. A null property value makes ToString throw,
                // and the exception propagates.
                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard").Get())
                {
                    _deviceToken += mo.GetPropertyValue("SerialNumber").ToString();
                }

                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_BIOS").Get())
                {
                    _deviceToken += mo.GetPropertyValue("SerialNumber").ToString();
                }

                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_Processor").Get())
                {
                    _deviceToken += mo.GetPropertyValue("ProcessorId").ToString();
                }

                foreach (ManagementObject mo in new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem").Get())
                {
                    _deviceToken += mo.GetPropertyValue("SerialNumber").ToString();
                }

                // MD5 yields 16 bytes, which become 32 uppercase hex characters.
                var _deviceTokenMD5 = ApplyMD5(_deviceToken);

                // encrypt and store
                var encrypted = encryption.Encrypt(_deviceTokenMD5);
                // The encrypted form is stored, but the plain hash is returned to the caller.
                deviceTokenStore.StoreToken(encrypted);

                return _deviceTokenMD5;
            }
            catch
            {
                throw;
            }
        }

        private static string ApplyMD5(string inputString)
        {
            using (MD5 md5 = MD5.Create())
            {
                // ASCII encoding turns any non-ASCII character into "?", so such characters do not
                // affect the hash individually.
                byte[] inputBytes = Encoding.ASCII.GetBytes(inputString);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "X2" writes each byte as two uppercase hex digits; for example, 10 becomes
                    // "0A".
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
