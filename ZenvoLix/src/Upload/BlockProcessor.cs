/*
 * Uploads a transfer's temporary zip in 1 MiB blocks, resuming after the highest completed block.
 * It seeks to that offset, reads each later block, sends it Base64-encoded and marks it Complete
 * before moving on. Before each block it checks the error handler, so a critical error stops the
 * upload through PelmerexStoppedException.
 */
using System;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Upload
{
    internal class BlockProcessor : IBlockProcessor
    {
        private IBlockNumberGetter _blockNumberGetter;
        private IBlockSender _blockSender;
        private IBlockStatusUpdater _blockStatusUpdater;

        private ISubStageProcessor _subStageProcessor;

        private IErrorHandler _errorHandler;

        private const string FileType = ".zip";
        
        /// <summary>
        /// 1,048,576 bytes; block i starts at byte (i - 1) * BlockSize.
        /// </summary>
        private const int BlockSize = (1024 * 1024) * 1;

        public BlockProcessor(IBlockNumberGetter _blockNumberGetter, IBlockSender _blockSender,
            IBlockStatusUpdater _blockStatusUpdater,
            ISubStageProcessor _subStageProcessor, IErrorHandler _errorHandler)
        {
            this._blockNumberGetter = _blockNumberGetter;
            this._blockSender = _blockSender;
            
            this._blockStatusUpdater = _blockStatusUpdater;

            this._subStageProcessor = _subStageProcessor;

            this._errorHandler = _errorHandler;
        }

        public void ProcessBlocks(TransferDataModel transferData)
        {
            try
            {
                int currentBlock = _blockNumberGetter.GetBlockNumber(transferData, "Complete");
                int totalBlocks = _blockNumberGetter.GetTotalBlocks(transferData);

                // Also true when no blocks are stored, because both numbers are then 0.
                if(currentBlock == totalBlocks)
                {
                    return;
                }

                using (System.IO.FileStream fileStream = System.IO.File.OpenRead(System.IO.Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken, transferData.TransferToken + FileType)))
                {
                    // Blocks start at 1, so this offset is the start of block currentBlock + 1.
                    // Example: 3 complete blocks gives offset 3,145,728, and block 4 is sent next.
                    // The long cast keeps offsets beyond 2 GiB from overflowing int.
                    fileStream.Seek((long)currentBlock * BlockSize, System.IO.SeekOrigin.Begin);

                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream))
                    {
                        for (int i = currentBlock + 1; i <= totalBlocks; i++)
                        {
                            if(_errorHandler.GetErrorData(transferData).IsCritical)
                            {
                                throw new PelmerexStoppedException();
                            }

                            _subStageProcessor.AddMessage(transferData, "Uploading " + i.ToString() + " of " + totalBlocks.ToString(), totalBlocks, i);

                            // ReadBytes returns fewer bytes for the final partial block. A failed
                            // send throws and leaves the block not Complete, so a retry sends it
                            // again.
                            if (!_blockSender.SendBlock(transferData, i, Convert.ToBase64String(reader.ReadBytes(BlockSize))))
                            {
                                throw new PelmerexBlockUploadException();
                            }

                            _blockStatusUpdater.UpdateStatus(transferData, i, "Complete");

                            _errorHandler.RaiseError(transferData, "ERROR_CLEAR", String.Empty);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
