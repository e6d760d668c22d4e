/*
 * Encrypts and posts one block to the external service. It sends only when the block matches the
 * first ManifestSent block the retriever returns in ascending order, and it uses that block's
 * stored chain value as the key. The send succeeds only when the service answers exactly OK.
 */
using System;
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;
using LorraLix.Encryption;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.Upload
{
    internal class BlockSender : IBlockSender
    {
        private readonly IExternalAccessor _externalAccess;
        private readonly IBlockDataRetriever _blockDataRetriever;
        private readonly IEncryption _encryption;

        public BlockSender(IExternalAccessor _externalAccess, IBlockDataRetriever _blockDataRetriever, IEncryption _encryption)
        {
            this._externalAccess = _externalAccess;
            this._blockDataRetriever = _blockDataRetriever;
            this._encryption = _encryption;
        }

        public bool SendBlock(TransferDataModel transferData, int blockNumber, string blockData)
        {
            try
            {
                // With no such block, a NullReferenceException is thrown, which the upload loop
                // counts as an unknown error.
                BlockData data = _blockDataRetriever.GetBlockData(transferData, "ManifestSent", Ordering.Ascending) ?? throw new NullReferenceException("Unable to locate block information for block " + blockNumber.ToString() + " for transfer " + transferData.SyncID);
                // A mismatch returns false instead of sending out of order; BlockProcessor turns
                // that into PelmerexBlockUploadException.
                if (data.BlockNumber != blockNumber)
                    return false;

                // The key is replaced on every call, so each block is encrypted under its own
                // chain value.
                _encryption.SetEncryptionKey(data.BlockChain);

                string encrypted = _encryption.Encrypt(blockData);
 
                // blockData arrives as Base64 text and is sent encrypted, together with the
                // version, user, device and transfer tokens.
                Dictionary<string, string> keyDatas = new Dictionary<string, string>()
                {
                    { "versionToken", transferData.Settings.VersionToken },
                    { "userDeviceToken", transferData.ProjectUserToken },
                    { "deviceID", transferData.Settings.DeviceToken },
                    { "transferToken", transferData.TransferToken },
                    { "blockNumber", blockNumber.ToString() },
                    { "blockData", encrypted }
                };

                return _externalAccess.MakeRequest("UploadProjectBlock", keyDatas, transferData.Settings.WebserviceConnection) == "OK";
            }
            catch
            {
                throw;
            }
        }
    }
}
