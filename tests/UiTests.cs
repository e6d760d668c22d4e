/*
 * Checks that the app built by the shared AppFixture can resolve a fixed list of service types
 * from its container, then that the settings it loads carry the expected version token. The
 * fixture's MauiApp arrives through the primary constructor, and the test only reads from it.
 */
using EvleLia;
using EvleLia.PlatformsInterfaces;
using GalmeFen.Authentication;
using GalmeFen.Language;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.Transfers;
using GalmeFen.User;
using GalroRel;
using LorraLix.Data;
using Microsoft.Extensions.DependencyInjection;
using SolraVik.Updater.Process;

namespace Pelmerex.Tests;

/// <summary>
/// The user interface's start: the app as MauiProgram builds it, with the services its pages resolve.
/// </summary>
[Collection("App")]
public class UiTests(AppFixture fixture)
{
    [Fact]
    public void AppIsCreatedWithEveryServiceItsPagesResolve()
    {
        // The same built app instance serves every test in the "App" collection, so resolving
        // services here may reuse singletons created by other tests.
        var app = fixture.MauiApp;

        // One entry is found by its full name in App's assembly rather than through typeof, while
        // all the others are referenced directly.
        Type[] pageServices =
        [
            typeof(ISettingsLoader), typeof(IUILanguage), typeof(IWorkController), typeof(IUpdateProcessor),
            typeof(IFolderPicker), typeof(INotificationService), typeof(App).Assembly.GetType("EvleLia.PlatformsInterfaces.IFolderOpener"),
            typeof(LorraLix.Logging.ILogger), typeof(IEULA), typeof(IUpdateChecker), typeof(ILoginUser), typeof(IRetrieveUser),
            typeof(IAuthenticateAutoLogin), typeof(IAuthenticatePath), typeof(IAuthenticateUnity),
            typeof(IProjectListRetrieveLocal), typeof(IProjectCheckFolderInUseLocal), typeof(IProjectCheckLastTransferCriticalLocal),
            typeof(IProjectCreate), typeof(IProjectDownloadItemsRetrieveExternal), typeof(IProjectDownloadItemsRetrieveLocal),
            typeof(IProjectDownloadItemsRetrieveReset), typeof(IProjectGetSizeLocal), typeof(IProjectRemoveProcessor),
            typeof(IProjectStorageChangeLocal), typeof(IProjectStorageCheck), typeof(IProjectUpdateEmailStatusLocal),
            typeof(IProjectUpdateUserListLocal), typeof(IProjectUploadItemsRetrieve), typeof(IProjectUserListRetrieveLocal),
            typeof(IProjectUserUsageRetrieveLocal), typeof(ITransferStatusLocal), typeof(IScheduleTransferLocal), typeof(IValidateTransferRequest),
        ];
        foreach (Type service in pageServices)
        {
            // GetRequiredService throws for a type with no registration, so the test stops at the
            // first unregistered type in the list.
            Assert.NotNull(app.Services.GetRequiredService(service));
        }
        // The settings the start reads come from the package database that App's constructor copied.
        Assert.Equal("E517ABE6-51E2-4E63-ACE1-65DCBAA59024", app.Services.GetRequiredService<ISettingsLoader>().LoadSettings().VersionToken);
    }
}
