/*
 * Contract with a key setter plus string encrypt and decrypt methods.
 */
namespace LorraLix.Encryption
{
    public interface IEncryption
    {
        void SetEncryptionKey(string key);

        string Encrypt(string input);

        string Decrypt(string input);
    }
}
