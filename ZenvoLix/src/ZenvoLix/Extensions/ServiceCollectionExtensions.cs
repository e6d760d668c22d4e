/*
 * Registers the transfer services with a Microsoft.Extensions.DependencyInjection container in one
 * call, grouped into shared process helpers, project data, upload, download and rollback. Every
 * registration is a singleton, so each service type resolves to one instance per container, and
 * any state an implementation keeps is shared by all its consumers. Where one interface has
 * several implementations, they are registered as keyed singletons and must be requested by their
 * exact key string. A plain, unkeyed resolve of such an interface finds no service.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer.Download;
using ZenvoLix.Transfer.ProjectData;
using ZenvoLix.Transfer.RollBack;
using ZenvoLix.Transfer.Upload;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Extensions
{
    public static class ServiceCollectionExtensions
    {
        #region Process

        /// <summary>
        /// Call this once per collection: a second call appends duplicate registrations, and
        /// single-service resolves then return the last one added.
        /// </summary>
        public static IServiceCollection AddTransfer(this IServiceCollection services)
        {
            services.AddSingleton<ITransferTokenGetter, TransferTokenGetter>();
            services.AddSingleton<ISubStageProcessor, SubStageProcessor>();
            services.AddSingleton<IErrorHandler, ErrorHandler>();
            services.AddSingleton<ITransferStatusGetter, TransferStatusGetter>();
            services.AddSingleton<IServerStatusConverter, ServerStatusConverter>();
            services.AddSingleton<IClientStatusSetter, ClientStatusSetter>();
            
            // Two IServerStatusSetter implementations share the interface, so they are keyed local
            // and external and must be resolved by one of those exact strings, for example with
            // FromKeyedServices.
            services.AddKeyedSingleton<IServerStatusSetter, ServerStatusSetter_Local>("local");
            services.AddKeyedSingleton<IServerStatusSetter, ServerStatusSetter_External>("external");
            
            services.AddSingleton<IServerStatusRequester, ServerStatusRequester>();
            services.AddSingleton<IBlockDataRetriever, BlockDataRetriever>();
            services.AddSingleton<IHandShaker, HandShaker>();
            services.AddSingleton<IReceiverGetter, ReceiverGetter>();
            services.AddSingleton<IFullChecker, FullChecker>();
            services.AddSingleton<ITransferCleaner, TransferCleaner>();
            services.AddSingleton<IFileWatchController, FileWatchController>();

            #endregion

            #region ProjectData

            // Creators, Updaters, Deleters
            services.AddSingleton<IProjectFolderUpdater, ProjectFolderUpdater>();
            services.AddSingleton<IProjectFolderDeleter, ProjectFolderDeleter>();
            // File deletion has two keyed variants, hierarchy and single; keys are compared as
            // plain strings, so they are case-sensitive and a typo only shows up when the service
            // is resolved.
            services.AddKeyedSingleton<IProjectFileDeleter, ProjectFileDeleter_Hierarchy>("hierarchy");
            services.AddKeyedSingleton<IProjectFileDeleter, ProjectFileDeleter_Single>("single");
            services.AddSingleton<IProjectFileCreator, ProjectFileCreator>();
            services.AddSingleton<IProjectFileUpdater, ProjectFileUpdater>();

            #endregion

            #region Upload

            // Changes
            services.AddSingleton<ITransferTimeSetter, TransferTimeSetter>();
            services.AddSingleton<IChangesPrepareProcessor, ChangesPrepareProcessor>();
            services.AddSingleton<ITransferTimeRetriever, TransferTimeRetriever>();
            // The change preparers and the transfer list retrievers both use the keys folder and
            // file; they do not clash because lookup pairs the key with the service type.
            services.AddKeyedSingleton<IChangesPreparer, ChangesPreparer_Folder>("folder");
            services.AddKeyedSingleton<IChangesPreparer, ChangesPreparer_File>("file");

            // Output
            services.AddSingleton<IOutputBuildProcessor, OutputBuildProcessor>();
            services.AddKeyedSingleton<ITransferListRetriever, TransferListRetriever_Folder>("folder");
            services.AddKeyedSingleton<ITransferListRetriever, TransferListRetriever_File>("file");
            services.AddSingleton<ISpecialFile, SpecialFile>();
            services.AddSingleton<IOutputBuilder, OutputBuilder>();

            // Manifest
            services.AddSingleton<IManifestBuilder, ManifestBuilder>();
            services.AddSingleton<IBlockChainBuilder, BlockChainBuilder>();
            services.AddSingleton<IBlockChainStore, BlockChainStore>();
            services.AddSingleton<IManifestProcessor, ManifestProcessor>();
            services.AddSingleton<IManifestRetriever, ManifestRetriever>();
            services.AddSingleton<IManifestFormatter, ManifestFormatter>();
            services.AddSingleton<IManifestSender, ManifestSender>();

            // Blocks
            services.AddSingleton<IBlockStatusUpdater, BlockStatusUpdater>();
            services.AddSingleton<IManifestChecker, ManifestChecker>();
            // Upload and Download each declare an IBlockProcessor and both namespaces are
            // imported, so the names are namespace-qualified to avoid an ambiguous reference.
            services.AddSingleton<Transfer.Upload.IBlockProcessor, Transfer.Upload.BlockProcessor>();
            services.AddSingleton<IBlockNumberGetter, BlockNumberGetter>();
            services.AddSingleton<IBlockSender, BlockSender>();

            #endregion

            #region Download

            // Storage
            services.AddSingleton<IStorageChecker, StorageChecker>();
            // Storage checking is split into a checker plus separate required and available
            // calculators, each registered on its own so it can be replaced without the others.
            services.AddSingleton<IStorageRequired, StorageRequired>();
            services.AddSingleton<IStorageAvailable, StorageAvailable>();

            // Block List
            services.AddSingleton<IBlockListProcessor, BlockListProcessor>();
            services.AddSingleton<IBlockListRetriever, BlockListRetriever>();

            // Blocks
            services.AddSingleton<Transfer.Download.IBlockProcessor, Transfer.Download.BlockProcessor>();
            services.AddSingleton<IBlockDownloader, BlockDownloader>();
            services.AddSingleton<IBlockValidator, BlockValidator>();
            services.AddSingleton<IFileBlockValidator, FileBlockValidator>();
            services.AddSingleton<IFileBuilder, FileBuilder>();
            services.AddSingleton<IBlockStatusSetter, BlockStatusSetter>();
            services.AddSingleton<IBlockStatusChecker, BlockStatusChecker>();

            // Archive
            services.AddSingleton<IArchiveUnpacker, ArchiveUnpacker>();
            services.AddSingleton<IArchiveFileExtractor, ArchiveFileExtractor>();
            // There are four keyed archive entry processors; choosing among updateFolder,
            // deleteFolder, deleteFile and standard is not done here, and an unregistered key
            // resolves no service.
            services.AddKeyedSingleton<IArchiveFileProcessor, ArchiveFileProcessor_UpdateFolder>("updateFolder");
            services.AddKeyedSingleton<IArchiveFileProcessor, ArchiveFileProcessor_DeleteFolder>("deleteFolder");
            services.AddKeyedSingleton<IArchiveFileProcessor, ArchiveFileProcessor_DeleteFile>("deleteFile");
            services.AddKeyedSingleton<IArchiveFileProcessor, ArchiveFileProcessor_Standard>("standard");

            #endregion

            #region RollBack

            // The container builds type-registered singletons on first resolve, so the order of
            // these rollback registrations has no effect on how their dependencies are wired.
            services.AddSingleton<IStageMessageRemover, StageMessageRemover>();
            services.AddSingleton<ICurrentStatusRetriever, CurrentStatusRetriever>();
            services.AddSingleton<IRestartTransferExternal, RestartTransferExternal>();
            services.AddSingleton<IRestartTransferInternal, RestartTransferInternal>();
            services.AddSingleton<IRollBackFinaliser, RollBackFinaliser>();
            services.AddSingleton<IRollBackDownload_DownloadBlocks, RollBackDownload_DownloadBlocks>();
            services.AddSingleton<IRollBackDownload_AwaitBlockList, RollBackDownload_AwaitBlockList>();
            services.AddSingleton<IRollBackDownload, RollBackDownload>();
            services.AddSingleton<IRollBackUpload_SendBlocks, RollBackUpload_SendBlocks>();
            services.AddSingleton<IRollBackUpload_SendManifest, RollBackUpload_SendManifest>();
            services.AddSingleton<IRollBackUpload_BuildManifest, RollBackUpload_BuildManifest>();
            services.AddSingleton<IRollBackUpload_BuildOutput, RollBackUpload_BuildOutput>();
            services.AddSingleton<IRollBackUpload_PrepareChanges, RollBackUpload_PrepareChanges>();
            services.AddSingleton<IRollBackUpload, RollBackUpload>();
            services.AddSingleton<IRollBackProcessor, RollBackProcessor>();

            #endregion
            // Returns the same collection instance so that further Add calls can be chained.
            return services;
        }
    }
}
