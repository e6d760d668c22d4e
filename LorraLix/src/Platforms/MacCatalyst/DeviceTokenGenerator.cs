/*
 * Supplies a per-device identifier string that stays the same across calls once stored. It reads
 * the stored encrypted token and its key, and returns the decrypted value when it parses as a
 * GUID. Otherwise it hashes a fresh GUID with MD5, encrypts the hash, stores it through the token
 * store and returns the plain hash. The key is set from the retrieved record before any Decrypt or
 * Encrypt call, and GenerateNewToken depends on that key already being set.
 */
using System.Security.Cryptography;
using System.Text;
using LorraLix.Data;
using LorraLix.Encryption;

namespace LorraLix.Platforms.MacCatalyst
{
    /// <summary>
    /// DeviceTokenGenerator class.
    /// </summary>
    internal class DeviceTokenGenerator : IDeviceTokenGenerator
    {
        private IDeviceTokenRetriever deviceTokenRetriever;
        private IDeviceTokenStore deviceTokenStore;
        private IEncryption encryption;

        /// <summary>
        /// Constructor for the DeviceTokenGenerator class.
        /// </summary>
        /// <param name="_deviceTokenRetriever">The device token retriever.</param>
        /// <param name="_deviceTokenStore">The device token store.</param>
        /// <param name="_encryption">The encryption.</param>
        public DeviceTokenGenerator(IDeviceTokenRetriever _deviceTokenRetriever, IDeviceTokenStore _deviceTokenStore, IEncryption _encryption)
        {
            deviceTokenRetriever = _deviceTokenRetriever;
            deviceTokenStore = _deviceTokenStore;
            encryption = _encryption;
        }//DeviceTokenGenerator

        /// <summary>
        /// Method to generate a token.
        /// </summary>
        /// <returns>The device token.</returns>
        public string GenerateToken()
        {
            string _token;
            try
            {
                var storedToken = deviceTokenRetriever.RetrieveDeviceToken();
                // This must come before both branches, because Decrypt below and Encrypt in
                // GenerateNewToken both use this key.
                encryption.SetEncryptionKey(storedToken.EncryptionKey);

                // An empty stored token means none has been saved yet, so a new one is created and
                // persisted.
                if (storedToken.DeviceToken == string.Empty)
                {
                    _token = GenerateNewToken();
                }
                else
                {
                    var decryptedToken = encryption.Decrypt(storedToken.DeviceToken);
                    // A decrypted value not in a GUID form is replaced. A stored token is a
                    // 32-digit hex hash, which Guid.TryParse accepts in its 32-digit form, so it
                    // is reused on later calls.
                    if (!Guid.TryParse(decryptedToken, out _))
                    {
                        _token = GenerateNewToken();
                    }
                    else
                    {
                        _token = decryptedToken;
                    }
                }
            }
            catch
            {
                throw;
            }
            return _token;
        }//GenerateToken

        private string GenerateNewToken()
        {
            try
            {
                string _token = ApplyMD5(Guid.NewGuid().ToString());
                var encryptedToken = encryption.Encrypt(_token);
                // The store receives only the encrypted form, while the caller gets the plain
                // hash.
                deviceTokenStore.StoreToken(encryptedToken);
                return _token;
            }
            catch
            {
                throw;
            }
        }//GenerateNewToken

        /// <summary>
        /// Method to apply MD5
        /// </summary>
        /// <param name="inputString">The string to hash.</param>
        /// <returns>The hash as an uppercase hex string.</returns>
        private static string ApplyMD5(string inputString)
        {
            try
            {
                using (MD5 md5 = MD5.Create())
                {
                    // A GUID string holds only hex digits and hyphens, so ASCII encoding keeps
                    // every character.
                    byte[] inputBytes = Encoding.ASCII.GetBytes(inputString);
                    byte[] hashBytes = md5.ComputeHash(inputBytes);

                    StringBuilder sb = new();
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        // "X2" gives two uppercase hex digits per byte, so the 16-byte hash
                        // becomes 32 characters.
                        sb.Append(hashBytes[i].ToString("X2"));
                    }

                    return sb.ToString();
                }
            }
            catch
            {
                throw;
            }
        }//ApplyMD5
    }//DeviceTokenGenerator
}//LorraLix.Platforms.MacCatalyst
