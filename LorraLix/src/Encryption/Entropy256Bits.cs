/*
 * Returns a new 32-byte array of cryptographically random bytes on every call to Generate.
 */
using System.Security.Cryptography;

namespace LorraLix.Encryption
{
	public class Entropy256Bits : IGenerateEntropy
	{
		public byte[] Generate()
		{
			byte[] salt = new byte[32];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(salt);
			}

			return salt;
		}
	}
}
