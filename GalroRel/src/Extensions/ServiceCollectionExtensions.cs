/*
 * Registers the whole module with Microsoft dependency injection. It first adds shared services
 * from the library extensions: device data, web services, SQLite at the given path, AES encryption
 * and transfer. It then binds each module interface to its implementation, grouped as work
 * controller, full check, file watching, realtime sync, transfer and project removal. Every
 * binding made directly here is a singleton except the event processor, so one instance per
 * provider is shared by all consumers. Several realtime interfaces get more than one
 * implementation, which consumers can take as an enumerable in registration order. Call this
 * before building the provider, since a built provider does not see later registrations.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Extensions;
using LorraLix.Extensions;
using GalroRel.FileWatching;
using GalroRel.FullChecking;
using GalroRel.RealtimeSync;
using GalroRel.RemoveProject;
using GalroRel.Transfer;

namespace GalroRel.Extensions;

/// <summary>
/// Declared static so that AddGalroRel can be called as an extension method on IServiceCollection.
/// </summary>
public static class ServiceCollectionExtensions
{
  public static IServiceCollection AddGalroRel(this IServiceCollection services, string databasePath)
  {
    // When a service type ends up registered more than once, a single resolution returns the last
    // registration. Placing these library calls first therefore lets the bindings below take
    // precedence over any overlapping type.
    services.AddDeviceData();
    services.AddWebservices();
    // The database path is passed only here; no other registration in this method uses it.
    services.AddSQLite(databasePath);
    services.AddAESEncryption();

    // AddTransfer is a library extension; this module's own transfer services are registered
    // further down.
    services.AddTransfer();

    //Work Controller
    services.AddSingleton<IWorkController, WorkController>();

    //Full Check
    services.AddSingleton<IFullCheckScheduled, FullCheckScheduled>();
    services.AddSingleton<IFullCheckTransferSuspend, FullCheckTransferSuspend>();
    services.AddSingleton<IFullCheckCleanup, FullCheckCleanup>();
    services.AddSingleton<IFullCheckFolders, FullCheckFolders>();
    services.AddSingleton<IFullCheckFiles, FullCheckFiles>();
    services.AddSingleton<IFullCheckSetStatus, FullCheckSetStatus>();
    // With singleton lifetime, each full-check part is created once per provider and shared by
    // every consumer, so any state it holds persists between checks.
    services.AddSingleton<IFullCheck, FullCheck>();

    //File Watching
    //File Watching - Event Processing
    services.AddSingleton<IDataRequestCreateFile, DataRequestCreateFile>();
    services.AddSingleton<IDataRequestDeleteFile, DataRequestDeleteFile>();
    services.AddSingleton<IDataRequestUpdateFile, DataRequestUpdateFile>();
    services.AddSingleton<IDataRequestUpdateFileHierarchy, DataRequestUpdateFileHierarchy>();
    services.AddSingleton<IDataRequestSubFiles, DataRequestSubFiles>();
    services.AddSingleton<IDataRequestUpdateFolder, DataRequestUpdateFolder>();
    services.AddSingleton<IDataRequestUpdateFolderHierarchy, DataRequestUpdateFolderHierarchy>();
    services.AddSingleton<IDataRequestSubFolders, DataRequestSubFolders>();
    services.AddSingleton<IEventRemoveSuspended, EventRemoveSuspended>();
    services.AddSingleton<IEventChanged, EventChanged>();
    services.AddSingleton<IEventCreated, EventCreated>();
    services.AddSingleton<IEventDeleted, EventDeleted>();
    services.AddSingleton<IEventRenamed, EventRenamed>();
    // This is the only transient here, so each resolution creates a new EventProcessor. A
    // singleton that takes it in its constructor still keeps the one instance it received.
    services.AddTransient<IEventProcessor, EventProcessor>();

    //File Watching - Watch Functionality
    services.AddSingleton<IGetObjectType, GetObjectType>();
    services.AddSingleton<IGetRelativePath, GetRelativePath>();
    services.AddSingleton<IGetExclusionRules, GetExclusionRules>();
    services.AddSingleton<ICheckExcluded, CheckExcluded>();
    services.AddSingleton<IProjectDetailsRetriever, ProjectDetailsRetriever>();
    services.AddSingleton<IProjectWatcher, ProjectWatcher>();
    services.AddSingleton<IRetrieveWatcherProjects, RetrieveWatcherPaths>();
    services.AddSingleton<IProjectWatchManager, ProjectWatchManager>();

    //Realtime Sync
    services.AddSingleton<ILocalSyncTimeUpdater, LocalSyncTimeUpdater>();
    services.AddSingleton<IExternalSyncTimeUpdater, ExternalSyncTimeUpdater>();
    services.AddSingleton<IRealtimeProcessor, RealtimeProcessor>();
    services.AddSingleton<IRealtimeManager, RealtimeManager>();
    // Three implementations share this interface. IEnumerable<ILocalDataRetriever> yields them in
    // this order, while resolving the interface alone returns only the last,
    // LocalDataRetriever_Projects.
    services.AddSingleton<ILocalDataRetriever, LocalDataRetriever_FirstSync>();
    services.AddSingleton<ILocalDataRetriever, LocalDataRetriever_Logins>();
    services.AddSingleton<ILocalDataRetriever, LocalDataRetriever_Projects>();
    // Same pattern per project: enumeration gives Transfers, Locks, BravoVans in this order.
    services.AddSingleton<ILocalDataRetrieverProject, LocalDataRetrieverProject_Transfers>();
    services.AddSingleton<ILocalDataRetrieverProject, LocalDataRetrieverProject_Locks>();
    services.AddSingleton<ILocalDataRetrieverProject, LocalDataRetrieverProject_BravoVans>();
    services.AddSingleton<IExternalDataRetriever, ExternalDataRetriever>();
    services.AddSingleton<IExternalDataProcessor, ExternalDataProcessor>();
    // A third implementation of this interface, TransferRestarts, is registered at the end of the
    // realtime group, so enumeration yields Logins, Projects, TransferRestarts.
    services.AddSingleton<IExternalDataItemProcessor, ExternalDataItemProcessor_Logins>();
    services.AddSingleton<IExternalDataItemProcessor, ExternalDataItemProcessor_Projects>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_Transfers>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_Locks>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_BravoVans>();
    // BravoVan item processors form their own group, separate from the project processors.
    services.AddSingleton<IExternalDataItemBravoVanProcessor, ExternalDataItemBravoVanProcessor_Core>();
    services.AddSingleton<IExternalDataItemBravoVanProcessor, ExternalDataItemBravoVanProcessor_Items>();
    services.AddSingleton<IExternalDataItemBravoVanProcessor, ExternalDataItemBravoVanProcessor_Users>();
    // These project processors come after the BravoVan group yet share the interface registered
    // above, so enumeration still includes them.
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_Links>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_Conflicts>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_History>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_Users>();
    services.AddSingleton<IExternalDataItemProjectProcessor, ExternalDataItemProjectProcessor_UsersUsage>();
    services.AddSingleton<IExternalDataItemProcessor, ExternalDataItemProcessor_TransferRestarts>();

    //Transfer
    services.AddSingleton<IRollBackRetriever, RollBackRetriever>();
    services.AddSingleton<ITransferRetriever, TransferRetriever>();
    services.AddSingleton<ITransferManager, TransferManager>();

    //Remove Projects
    services.AddSingleton<IRemoveProjectRetriever, RemoveProjectRetriever>();
    services.AddSingleton<IRemoveProjectProcessor, RemoveProjectProcessor>();
    services.AddSingleton<IRemoveProjectLocal, RemoveProjectLocal>();
    services.AddSingleton<IRemoveProjectFinalise, RemoveProjectFinalise>();
    services.AddSingleton<IRemoveProjectManager, RemoveProjectManager>();

    // Returning the same collection lets callers chain further registrations.
    return services;
  }

}
