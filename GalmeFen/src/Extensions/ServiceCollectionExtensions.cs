/*
 * Registers the GalmeFen services on a dependency-injection container in one call and returns the
 * same collection. It first adds SQLite data access for the given database path and AES encryption
 * from LorraLix, then maps each GalmeFen interface to its implementation. Every GalmeFen service
 * here is a singleton, so one instance is shared for the container's lifetime, and any state it
 * keeps is shared too, such as the display texts that UILanguage loads.
 */
using Microsoft.Extensions.DependencyInjection;
using GalmeFen.Authentication;
using GalmeFen.Language;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.Storage;
using GalmeFen.Transfers;
using GalmeFen.User;
using LorraLix.DataProcessing;
using LorraLix.Extensions;

namespace GalmeFen.Extensions;
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// databasePath goes straight to AddSQLite; nothing in this method checks it.
    /// </summary>
    public static IServiceCollection AddGalmeFen(this IServiceCollection services, string databasePath)
    {
        // Add required LorraLix data access services
        services.AddSQLite(databasePath);
        services.AddAESEncryption();

        // Product-related Services
        services.AddSingleton<IEULA, EULA>();
        services.AddSingleton<IUpdateChecker, UpdateChecker>();

        // Authentication-related Services
        services.AddSingleton<IAuthenticateAutoLogin, AuthenticateAutoLogin>();
        services.AddSingleton<IAuthenticatePath, AuthenticatePath>();
        services.AddSingleton<IAuthenticateUnity, AuthenticateUnity>();
        services.AddSingleton<IAuthenticateUser, AuthenticateUser>();

        // User-related Services
        services.AddSingleton<ILoginUser, LoginUser>();
        services.AddSingleton<IRetrieveUser, RetrieveUser>();

        // Project-related Services
        services.AddSingleton<IProjectStorageCheck, ProjectStorageCheck>();
        services.AddSingleton<IProjectCreate, ProjectCreate>();
        services.AddSingleton<IProjectCheckFolderInUseLocal, ProjectCheckFolderInUseLocal>();
        services.AddSingleton<IProjectCheckHasFolderLocal, ProjectCheckHasFolderLocal>();
        services.AddSingleton<IProjectGetSizeLocal, ProjectGetSizeLocal>();
        services.AddSingleton<IProjectListRetrieveLocal, ProjectListRetrieveLocal>();
        services.AddSingleton<IProjectUserListRetrieveLocal, ProjectUserListRetrieveLocal>();
        services.AddSingleton<IProjectUserUsageRetrieveLocal, ProjectUserUsageRetrieveLocal>();
        services.AddSingleton<IProjectRegisterExternal, ProjectRegisterExternal>();
        services.AddSingleton<IProjectRegisterLocal, ProjectRegisterLocal>();
        services.AddSingleton<IProjectRemoveProcessor, ProjectRemoveProcessor>();
        services.AddSingleton<IProjectRemoveExternal, ProjectRemoveExternal>();
        services.AddSingleton<IProjectRemoveLocal, ProjectRemoveLocal>();
        services.AddSingleton<IProjectRetrieveLocal, ProjectRetrieveLocal>();
        services.AddSingleton<IProjectSetFolderLocal, ProjectSetFolderLocal>();
        services.AddSingleton<IProjectUpdateEmailStatusLocal, ProjectUpdateEmailStatusLocal>();
        services.AddSingleton<IProjectUpdateUserListLocal, ProjectUpdateUserListLocal>();
        services.AddSingleton<IProjectVerifyStorageExternal, ProjectVerifyStorageExternal>();

        // ProjectTransferSet-related Services
        services.AddSingleton<IProjectUploadItemsRetrieve, ProjectUploadItemsRetrieve>();
        services.AddSingleton<IProjectDownloadItemsRetrieveExternal, ProjectDownloadItemsRetrieveExternal>();
        services.AddSingleton<IProjectDownloadItemsRetrieveLocal, ProjectDownloadItemsRetrieveLocal>();
        services.AddSingleton<IProjectDownloadItemsRetrieveReset,ProjectDownloadItemsRetrieveReset>();
        services.AddSingleton<IProjectCheckLastTransferCriticalLocal, ProjectCheckLastTransferCriticalLocal>();

        // Storage-related Services
        services.AddSingleton<IFullCheckStatusLocal, FullCheckStatusLocal>();
        services.AddSingleton<IStorageExclusionsLocal, StorageExclusionsLocal>();
        services.AddSingleton<IStorageTotalFolderLocal, StorageTotalFolderLocal>();

        // Transfer-related Services
        services.AddSingleton<IProjectStorageChangeLocal, ProjectStorageChangeLocal>();
        services.AddSingleton<IValidateTransferRequest, ValidateTransferRequest>();
        services.AddSingleton<IProjectTransfer, ProjectTransfer>();
        services.AddSingleton<ITransferStatusLocal, TransferStatusLocal>();

        // language-related Services
        services.AddSingleton<IUILanguage, UILanguage>();

        // DataProcessing-related Services
        services.AddSingleton<IStringToDataSet, XMLToDataSet>();
        services.AddSingleton<IScheduleTransferLocal, ScheduleTransferLocal>();

        // Returning the same collection lets callers chain further registrations after
        // AddGalmeFen.
        return services;
    }
}
