/*
 * Runs the program's account, update and project services against the in-process server, each test
 * on fresh device databases made by the base class. `ShareAsync` is the path most tests start
 * from. It logs in and builds a project folder under the home's Documents. It then passes the
 * path, project-type and storage checks, registers the project with one invited member, and
 * validates and schedules the initial upload. It returns null when the storage check fails. The
 * tests then read back local project and member lists, or attach the shared project on a second
 * device with the access token found in the server's output.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using GalmeFen.Authentication;
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.Transfers;
using GalmeFen.User;
using LorraLix.Data;
using LorraLix.DataAccess;
using LorraLix.Exceptions;
using LorraLix.Models;
using Microsoft.Extensions.DependencyInjection;
using PelmerexServer;
using SolraVik.Models;
using SolraVik.Updater.Process;

namespace Pelmerex.Tests;

/// <summary>
/// The program's jobs against the replacement server: accounts, product updates and projects.
/// </summary>
public class ServerJobTests : ServerHome
{
    [Fact]
    public async Task LogInAndOutAndSignOnToBilling()
    {
        var device = Device("desk");
        var settings = device.Settings();
        var login = device.Get<ILoginUser>();

        // A wrong password returns false and leaves the device logged out.
        Assert.False(login.LogIn("ann@example.com", "wrong", settings));
        Assert.False(device.Get<IRetrieveUser>().RetrieveUserData().LoggedIn);

        // The address differs from the account's only in its first letter's case and still logs
        // in.
        Assert.True(await login.LogInAsync("Ann@example.com", "ann-secret", settings));
        var user = device.Get<IRetrieveUser>().RetrieveUserData();
        Assert.True(user.LoggedIn && user.Subscription);
        // The display name and the 1 << 30 storage are those the server settings give the
        // subscribed account.
        Assert.Equal(("Ann", 1 << 30), (user.DisplayName, user.Storage));

        string commandToken = await device.Get<IAuthenticateAutoLogin>().AuthenticateAsync(user, "mybilling", settings);
        // The server writes the billing sign-on request to its output, so finding both tokens
        // there shows the command token was sent with the login token.
        Assert.Contains($"commandtoken={commandToken}&logintoken={user.LoginToken}", _output.ToString());

        Assert.True(login.LogOut());
        Assert.False(device.Get<IRetrieveUser>().RetrieveUserData().LoggedIn);
    }

    [Fact]
    public async Task AnOldVersionIsRefusedAndUpdatedFromTheServersUpdateFiles()
    {
        // The current version is marked as carrying resources, and the zip below, named after its
        // token, is what the update fetches.
        _serverSettings.Versions[^1].HasResources = true;
        string resources = Path.Combine(_serverSettings.Updates, CurrentVersion, "Resources");
        Directory.CreateDirectory(resources);
        // The zip's one entry holds a SQL statement; the changed website setting asserted after
        // the update shows it was run on the device database.
        using (var zip = ZipFile.Open(Path.Combine(resources, CurrentVersion + ".zip"), ZipArchiveMode.Create))
        using (var sql = new StreamWriter(zip.CreateEntry("Settings.pelmerexdb").Open()))
            sql.WriteLine("UPDATE zp_Settings SET SettingValue = 'www.example.com' WHERE SettingName = 'WEBSITE';");
        // The device is given the older version token, so the server reports it out of date.
        var device = Device("desk", OldVersion);
        var settings = device.Settings();

        var check = await device.Get<IUpdateChecker>().CheckForUpdateAsync(settings);
        Assert.Equal((true, CurrentVersion), (check.UpdateRequired, check.TargetUpdateToken));
        // While out of date, login throws rather than returning false.
        Assert.Throws<PelmerexOutOfDateException>(() => device.Get<ILoginUser>().LogIn("ann@example.com", "ann-secret", settings));

        Assert.Equal(UpdateResult.Success, await device.Get<IUpdateProcessor>().UpdateAsync(settings.VersionToken, Guid.Empty.ToString(), settings));
        // Settings are loaded again because the earlier object still holds the values from before
        // the update.
        settings = device.Settings();
        Assert.Equal((CurrentVersion, "1.0.0", "www.example.com"), (settings.VersionToken, settings.VersionNo, settings.WebsiteURL));
        // Once on the current token the check asks for no update and login succeeds.
        Assert.False((await device.Get<IUpdateChecker>().CheckForUpdateAsync(settings)).UpdateRequired);
        Assert.True(device.Get<ILoginUser>().LogIn("ann@example.com", "ann-secret", settings));
    }

    /// <summary>
    /// The Share button's handler on a Unity folder in ~/Documents: path and Unity checks, storage
    /// check, registration with a user to share with, transfer validation and the initial upload.
    /// </summary>
    internal static async Task<ProjectModel> ShareAsync(IServiceProvider device, string email, string password)
    {
        var settings = device.Settings();
        Assert.True(await device.Get<ILoginUser>().LogInAsync(email, password, settings));
        // Read from HOME because this static helper has no access to the base class's home; tests
        // that look for the folder under that home's Documents rely on the two agreeing.
        string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents", "Game");
        Directory.CreateDirectory(Path.Combine(folder, "Assets"));
        Directory.CreateDirectory(Path.Combine(folder, "ProjectSettings"));
        // Gives the folder the layout the project-type check below is asserted to accept.
        File.WriteAllText(Path.Combine(folder, "ProjectSettings", "ProjectVersion.txt"), "m_EditorVersion: 6000.0.1f1");

        Assert.Equal(PathAuthentication.Allowed, await device.Get<IAuthenticatePath>().AuthenticateAsync(folder));
        Assert.True(device.Get<IAuthenticateUnity>().IsUnity(folder));
        var storage = await device.Get<IProjectStorageCheck>().CheckStorageAsync(folder, 2, settings);
        // Null is returned instead of failing, which the refused-share test relies on.
        if (!storage.Passed)
            return null;
        // The invited member starts as a OneWay share; the later member-list asserts read this
        // entry back.
        var project = await device.Get<IProjectCreate>().RegisterAsync(folder, ProjectTypes.Unity,
            [new ProjectUserModel(null, null, "cy@example.com", null, ShareTypes.OneWay, null)], settings);
        Assert.Equal(ValidateTransferRequestResult.Pass,
            await device.Get<IValidateTransferRequest>().ValidateAsync(project.ProjectUserToken, TransferTypes.Upload, settings, storage));
        // Schedules the initial upload with the storage the check required and a message for the
        // invitees.
        await device.Get<IScheduleTransferLocal>().CreateAsync(project.ProjectUserToken, TransferTypes.Upload, storage.StorageRequired, "Here it is", true);
        return project;
    }

    [Fact]
    public async Task ShareAFolderAsANewProjectAndManageIt()
    {
        var device = Device("desk");

        var project = await ShareAsync(device, "ann@example.com", "ann-secret");
        // The device that shares the folder is recorded as its owner, and the name comes from the
        // folder.
        Assert.Equal(("Game", ProjectTypes.Unity, true), (project.DisplayName, project.ProjectType, project.Owner));
        var upload = device.Get<ITransferStatusLocal>().GetStatus();
        Assert.Equal((project.ProjectUserToken, TransferTypes.Upload), (upload.ProjectUserToken, upload.SyncType));

        var listed = Assert.Single(device.Get<IProjectListRetrieveLocal>().GetProjects());
        Assert.Equal((project.ProjectUserToken, "Game", ProjectTypes.Unity), (listed.ProjectUserToken, listed.DisplayName, listed.ProjectType));
        var invited = Assert.Single(device.Get<IProjectUserListRetrieveLocal>().Retrieve(listed));
        Assert.Equal(("cy@example.com", ShareTypes.OneWay), (invited.Email, invited.ShareType));
        // The project's recorded size starts at zero files.
        Assert.Equal(0, device.Get<IProjectGetSizeLocal>().GetProjectSize(project.ProjectUserToken).FileCount);
        // The flag is stored locally and shows in the next project list read.
        device.Get<IProjectUpdateEmailStatusLocal>().SetSendEmails(project.ProjectUserToken, true);
        Assert.True(Assert.Single(device.Get<IProjectListRetrieveLocal>().GetProjects()).SendEmails);
    }

    [Fact]
    public async Task ShareIsRefusedWithoutASubscription()
    {
        var device = Device("desk");
        var settings = device.Settings();

        // The account without a subscription fails the storage check inside `ShareAsync`, so
        // nothing is registered.
        Assert.Null(await ShareAsync(device, "bob@example.com", "bob-secret"));
        Assert.False(device.Get<IRetrieveUser>().RetrieveUserData().Subscription);
        var storage = device.Get<IProjectStorageCheck>().CheckStorage(Path.Combine(_home, "Documents", "Game"), 1, settings);
        // With no storage on the account, the deficit equals the whole requirement.
        Assert.Equal((false, true, storage.StorageRequired), (storage.Passed, storage.IsOwner, storage.StorageDeficit));
        // A direct registration is refused with a plain Exception whose message is SUBFAIL, and no
        // project is listed afterwards.
        var refused = Assert.Throws<Exception>(() => device.Get<IProjectCreate>().Register(Path.Combine(_home, "Documents", "Game"), ProjectTypes.Unity, [], settings));
        Assert.Equal("SUBFAIL", refused.Message);
        Assert.Empty(device.Get<IProjectListRetrieveLocal>().GetProjects());
    }

    [Fact]
    public async Task AttachAProjectByAccessTokenOnAnotherDevice()
    {
        var project = await ShareAsync(Device("desk"), "ann@example.com", "ann-secret");
        var laptop = Device("laptop");
        var settings = laptop.Settings();
        string root = Path.Combine(_home, "Documents", "Laptop");
        Directory.CreateDirectory(root);

        // A random token is refused with a plain Exception whose message is INVALID.
        var refused = Assert.Throws<Exception>(() => laptop.Get<IProjectCreate>().RegisterUser(Guid.NewGuid().ToString(), root, settings));
        Assert.Equal("INVALID", refused.Message);

        // The token is the last one the server printed for this address while sharing.
        var attached = await laptop.Get<IProjectCreate>().RegisterUserAsync(AccessToken("ann@example.com"), root, settings);
        // The attached project gets its own user token on this device, is owned by the same
        // account, and is placed under the given root in a folder named after the project.
        Assert.NotEqual(project.ProjectUserToken, attached.ProjectUserToken);
        Assert.Equal(("Game", ProjectTypes.Unity, true, Path.Combine(root, "Game")), (attached.DisplayName, attached.ProjectType, attached.Owner, attached.ProjectFolder));
        Assert.True(Directory.Exists(attached.ProjectFolder));
        Assert.Equal(attached.ProjectUserToken, Assert.Single(laptop.Get<IProjectListRetrieveLocal>().GetProjects()).ProjectUserToken);

        // Retrieving the download items sets the project's item token, while the local list stays
        // empty since the share's upload was only scheduled, never run.
        await laptop.Get<IProjectDownloadItemsRetrieveExternal>().RetrieveAsync(attached, settings);
        Assert.NotEqual(Guid.Empty.ToString(), attached.DownloadItemToken);
        Assert.Empty(await laptop.Get<IProjectDownloadItemsRetrieveLocal>().RetrieveAsync(attached));
    }

    [Fact]
    public async Task UnlinkAProject()
    {
        var device = Device("desk");
        var project = await ShareAsync(device, "ann@example.com", "ann-secret");
        var settings = device.Settings();

        // After removal the project is gone from the list, a second removal returns false, and
        // transfer validation reports it missing.
        Assert.True(await device.Get<IProjectRemoveProcessor>().RemoveAsync(project.ProjectUserToken, settings));
        Assert.Empty(device.Get<IProjectListRetrieveLocal>().GetProjects());
        Assert.False(device.Get<IProjectRemoveProcessor>().Remove(project.ProjectUserToken, settings));
        Assert.Equal(ValidateTransferRequestResult.FailProjectNotExists, device.Get<IValidateTransferRequest>().Validate(project.ProjectUserToken,
            TransferTypes.Download, settings, new StorageModel(Guid.NewGuid(), true, 0, 0, true)));
    }
}

static class DeviceExtensions
{
    /// <summary>
    /// `GetRequiredService` throws when the type is not registered, so a missing registration fails
    /// the test at the call.
    /// </summary>
    public static T Get<T>(this IServiceProvider device) => device.GetRequiredService<T>();

    /// <summary>
    /// Loads settings from the device database on each call, so callers read it again after
    /// anything that changes settings.
    /// </summary>
    public static Settings Settings(this IServiceProvider device) => device.Get<ISettingsLoader>().LoadSettings();
}
