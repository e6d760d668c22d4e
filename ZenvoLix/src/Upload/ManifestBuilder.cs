/*
 * Splits the transfer's zip into fixed blocks of 1,048,576 bytes and passes each block not yet
 * stored to a chain builder, storing the returned string under the block's 1-based number. It
 * resumes from the latest 'Pending' block data the retriever returns when asked for descending
 * order. That block's number sets where reading starts, and its chain value, decoded from Base64,
 * seeds the builder. The zip must already exist at TempFolderPath, token folder, token plus .zip,
 * the path OutputBuilder writes. A critical error recorded for the transfer stops the loop before
 * the next block.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Upload;

internal class ManifestBuilder : IManifestBuilder
{
    private readonly IBlockDataRetriever _blockDataRetriever;
    private readonly IBlockChainStore _blockChainStore;
    private readonly ISubStageProcessor _subStageProcessor;
    private readonly IErrorHandler _errorHandler;
    private readonly IServiceProvider _serviceProvider;
    private const string FileType = ".zip";
    private const int BlockSize = 1048576;

    public ManifestBuilder(IBlockDataRetriever _blockDataRetriever, IBlockChainStore _blockChainStore, ISubStageProcessor _subStageProcessor, IErrorHandler _errorHandler, IServiceProvider _serviceProvider)
    {
        this._blockDataRetriever = _blockDataRetriever;
        this._blockChainStore = _blockChainStore;
        this._subStageProcessor = _subStageProcessor;
        this._errorHandler = _errorHandler;
        this._serviceProvider = _serviceProvider;
    }

    /// <summary>
    /// Build the manifest for the transfer
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void BuildManifest(TransferDataModel transferData)
    {
        try
        {
            var latestBlock = _blockDataRetriever.GetBlockData(transferData, "Pending", Ordering.Descending);

            var lastBlocknumber = 0;
            // A new builder is created on every call, so chain state from an earlier build never
            // carries into this one.
            var blockChainBuilder = (IBlockChainBuilder)ActivatorUtilities.CreateInstance(_serviceProvider, typeof(BlockChainBuilder));
            if (latestBlock != null)
            {
                lastBlocknumber = latestBlock.BlockNumber;
                blockChainBuilder.Initialise(Convert.FromBase64String(latestBlock.BlockChain));
            }

            using (var fileStream = File.OpenRead(Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken, transferData.TransferToken + FileType)))
            {
                // For example, a 2,500,000-byte file gives 2.38, rounded up to 3 blocks. If block
                // 3 is already stored, nothing is done, and an empty file gives 0 blocks and
                // returns at once.
                int numberOfBlocks = (int)Math.Ceiling(fileStream.Length / (double)BlockSize);
                if (lastBlocknumber == numberOfBlocks)
                {
                    return;
                }

                // With block 1 stored, reading starts at byte 1,048,576 and the loop covers blocks
                // 2 and 3.
                fileStream.Seek((long)lastBlocknumber * BlockSize, SeekOrigin.Begin);
                using (var reader = new BinaryReader(fileStream))
                {
                    for (int i = lastBlocknumber + 1; i <= numberOfBlocks; i++)
                    {
                        if (_errorHandler.GetErrorData(transferData).IsCritical)
                        {
                            throw new PelmerexStoppedException();
                        }

                        _subStageProcessor.AddMessage(transferData, i.ToString() + "/" + numberOfBlocks.ToString(), numberOfBlocks, i);

                        // The final block can be shorter; in the 2,500,000-byte example, block 3
                        // reads 402,848 bytes.
                        byte[] block = reader.ReadBytes(BlockSize);

                        // Blocks must reach the builder in ascending order, because each result
                        // follows on from the chain state left by the block before it.
                        string returnBlock = blockChainBuilder.BuildBlockChain(block);
                        _blockChainStore.StoreBlockChain(transferData, i.ToString(), returnBlock);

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
