/*
 * Keeps a running SHA-512 chain. Each call hashes the block, appends that 64-byte hash to the
 * previous chain value and hashes the pair, returning the new 64-byte value as 88 Base64
 * characters.
 */
using System;
using System.Security.Cryptography;

namespace ZenvoLix.Transfer.Upload
{
    internal class BlockChainBuilder : IBlockChainBuilder
    {
        byte[] _chainData = new byte[0];

        /// <summary>
        /// Seeds the chain; without a seed, the first value is the SHA-512 of the block's hash
        /// alone.
        /// </summary>
        public void Initialise(byte[] chainData)
        {
            _chainData = chainData;
        }

        public string BuildBlockChain(byte[] blockData)
        {
            try
            {
                SHA512 sha512 = SHA512.Create();
                byte[] hash = sha512.ComputeHash(blockData);

                byte[] combinedData = new byte[_chainData.Length + hash.Length];
                Buffer.BlockCopy(_chainData, 0, combinedData, 0, _chainData.Length);
                Buffer.BlockCopy(hash, 0, combinedData, _chainData.Length, hash.Length);

                _chainData = sha512.ComputeHash(combinedData);

                return Convert.ToBase64String(_chainData);
            }
            catch
            {
                throw;
            }
        }
    }
}
