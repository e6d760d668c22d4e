/*
 * Verifies a decoded block against its expected chain value. The SHA-512 of the block bytes is
 * joined after the previous block's chain bytes and hashed again. The base64 of that result must
 * equal the block's stored BlockChain.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Download
{
    internal class BlockValidator : IBlockValidator
    {
        public bool Validate(BlockData blockData, byte[] blockBytes)
        {
            if (blockData == null || blockBytes == null)
            {
                return false;
            }

            var sha512Hasher = SHA512.Create();

            var blockHash = sha512Hasher.ComputeHash(blockBytes);
            byte[] combinedHash;

            // "NONE" marks a block with no predecessor, so its chain value is the SHA-512 of its
            // own hash alone.
            if (blockData.PreviousBlockChain == "NONE")
            {
                combinedHash = blockHash;
            }
            else
            {
                // A previous chain made by this same scheme decodes to 64 bytes, so the combined
                // buffer is 128 bytes with the older hash first.
                byte[] previousHash = Convert.FromBase64String(blockData.PreviousBlockChain);
                
                combinedHash = new byte[previousHash.Length + blockHash.Length];
                Buffer.BlockCopy(previousHash, 0, combinedHash, 0, previousHash.Length);
                Buffer.BlockCopy(blockHash, 0, combinedHash, previousHash.Length, blockHash.Length);
            }

            var calculatedBlockChain = Convert.ToBase64String(sha512Hasher.ComputeHash(combinedHash));

            // The comparison is an exact, case-sensitive string match of the base64 text.
            return calculatedBlockChain == blockData.BlockChain;
        }
    }
}
