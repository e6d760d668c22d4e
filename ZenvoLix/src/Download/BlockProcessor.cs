/*
 * Downloads, decrypts and checks one pending block of a transfer per call, then appends it to a
 * temp file. Process takes the first "WAITING_TO_DOWNLOAD" block in ascending order and reports
 * progress. It decrypts and base64-decodes the payload and verifies its hash chain. It then asks
 * the file validator whether the block is already on disk, is next to append, or conflicts. After
 * appending, it checks again and marks the block "DOWNLOADED". False means no block was waiting,
 * true means one block finished, and every failure throws.
 */
using System;
using System.IO;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;
using LorraLix.Encryption;

namespace ZenvoLix.Transfer.Download
{
    internal class BlockProcessor : IBlockProcessor
    {
        private IBlockDataRetriever blockDataRetriever;
        private IBlockDownloader blockDownloader;
        private IBlockValidator blockValidator;
        private IFileBlockValidator fileBlockValidator;
        private IFileBuilder fileBuilder;
        private IBlockStatusSetter blockStatusSetter;
        private ISubStageProcessor subStageProcessor;
        private IEncryption encryption;

        const string FileProcessed = "DOWNLOADED";
        const string FileType = ".zip";

        public BlockProcessor(
            IBlockDataRetriever _blockDataRetriever,
            IBlockDownloader _blockDownloader,
            IBlockValidator _blockValidator,
            IFileBlockValidator _fileBlockValidator,
            IFileBuilder _fileBuilder,
            IBlockStatusSetter _blockStatusSetter,
            ISubStageProcessor _subStageProcessor,
            IEncryption _encryption)
        {
            blockDataRetriever = _blockDataRetriever;
            blockDownloader = _blockDownloader;
            blockValidator = _blockValidator;
            fileBlockValidator = _fileBlockValidator;
            fileBuilder = _fileBuilder;
            blockStatusSetter = _blockStatusSetter;
            subStageProcessor = _subStageProcessor;
            encryption = _encryption;
        }

        public bool Process(TransferDataModel transferData)
        {
            try
            {
                // Ascending order hands out the lowest pending block number first, which is the
                // only block the file validator accepts for appending.
                var blockData = blockDataRetriever.GetBlockData(
                    transferData,
                    "WAITING_TO_DOWNLOAD", 
                    Ordering.Ascending);

                // if there is no block data, then the processing is complete
                if (blockData == null)
                {
                    return false;
                }

                subStageProcessor.AddMessage(
                    transferData, 
                    $"Downloading {blockData.BlockNumber} of {blockData.TotalBlocks}",
                    blockData.TotalBlocks, 
                    blockData.BlockNumber);

                // The block's own chain value is the decryption key, so it must be set before
                // Decrypt runs; BlockValidator later checks the same value against the decoded
                // bytes.
                encryption.SetEncryptionKey(blockData.BlockChain);
                var blockBytes = Convert.FromBase64String(encryption.Decrypt(blockDownloader.Download(transferData, blockData.BlockNumber)));
                var blockValid = blockValidator.Validate(blockData, blockBytes);

                if (!blockValid)
                {
                    throw new PelmerexBlockValidationFailureException();
                }

                var folderPath = Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken);
                var filePath = Path.Combine(folderPath, transferData.TransferToken + FileType);
                // Checking before writing lets a retried block that is already on disk be marked
                // done without being appended twice. For example, block 3 is compared at byte
                // 2,097,152 when the file is longer than that.
                var fileReady = fileBlockValidator.Validate(filePath, blockData.BlockNumber, blockBytes);

                if (fileReady == FileBlockResults.Failed)
                {
                    throw new PelmerexFileInvalidException();
                }

                if (fileReady == FileBlockResults.Complete)
                {
                    blockStatusSetter.SetStatus(transferData, blockData.BlockNumber, FileProcessed);
                    return true;
                }
                
                // Only ReadyToProcess reaches this append, meaning the file ends exactly at this
                // block's start offset, so the bytes land in their place.
                fileBuilder.AddBlock(folderPath, filePath, blockBytes);

                // After the append the file extends past the block's offset, so the same check now
                // compares the written bytes and should give Complete.
                var processingResults = fileBlockValidator.Validate(filePath, blockData.BlockNumber, blockBytes);

                if (processingResults == FileBlockResults.Complete)
                {
                    blockStatusSetter.SetStatus(transferData, blockData.BlockNumber, FileProcessed);
                    return true;
                }
                    
                // Any other result after appending means the bytes at the block's offset don't
                // match what was just written.
                throw new PelmerexFileInvalidException();
            }
            catch
            {
                throw;
            }
        }
    }
}
