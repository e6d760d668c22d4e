/*
 * Tests the package database and files as the app's start leaves them. xUnit makes a new instance
 * for each test, so each test gets its own temporary home and database copy from AppHome. Each
 * test builds its services with Services() and reads or changes that copy through them.
 */
using System.Data;
using GalmeFen.Helper;
using GalmeFen.Language;
using GalmeFen.Models;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.Storage;
using LorraLix.Data;
using LorraLix.DataAccess;
using Microsoft.Extensions.DependencyInjection;

namespace Pelmerex.Tests;

/// <summary>
/// The package database and files as the app's start leaves them (fresh copies under the program's
/// folder in a temporary home), through the services as MauiProgram registers them.
/// </summary>
public class DatabaseTests : AppHome
{
    [Fact]
    public void SettingsLoadFromAFreshCopyWithADeviceTokenThatStays()
    {
        var settings = Services().GetRequiredService<ISettingsLoader>().LoadSettings();

        Assert.Equal("E517ABE6-51E2-4E63-ACE1-65DCBAA59024", settings.VersionToken);
        Assert.Equal("http://127.0.0.1:5080/PelmerexService/PelmerexService.asmx", settings.WebserviceConnection.EndPoint);
        Assert.EndsWith("PelmerexStatus/PelmerexStatus.asmx", settings.StatusWebserviceConnection.EndPoint);
        Assert.Equal("", settings.EULA);
        Assert.Matches("^[0-9A-F]{32}$", settings.DeviceToken);
        // A second provider over the same file must read back the same device token, so the token
        // is stored in the database rather than made anew on each load.
        Assert.Equal(settings.DeviceToken, Services().GetRequiredService<ISettingsLoader>().LoadSettings().DeviceToken);
    }

    [Fact]
    public async Task TheEulaAgreementIsStoredInTheSettings()
    {
        var services = Services();
        await services.GetRequiredService<IEULA>().AgreeAsync();

        // The fresh copy's EULA value is "", so a value that parses as a date shows the agreement
        // was written.
        Assert.True(DateTime.TryParse(services.GetRequiredService<ISettingsLoader>().LoadSettings().EULA, out _));
    }

    [Fact]
    public void DisplayTextComesFromTheLanguageAndAMissingTagGivesItsMarker()
    {
        var language = Services().GetRequiredService<IUILanguage>();

        Assert.Equal("Log in", language.GetDisplayText("Main_Button_Login"));
        // A tag the language lacks comes back as its name wrapped in this marker, not as an empty
        // string.
        Assert.Equal("#~#NOLABELSET_No_Such_Tag#~#", language.GetDisplayText("No_Such_Tag"));
    }

    [Fact]
    public void AUnityProjectGetsTheFolderExclusionsOfTheCopiedList()
    {
        var services = Services();
        string token = Guid.NewGuid().ToString().ToUpper();
        services.GetRequiredService<IProjectRegisterLocal>().Register(new ProjectCreateModel(token, Guid.NewGuid().ToString(),
            Guid.NewGuid().ToString(), "Game", ProjectTypes.Unity, true, Path.Combine(_home, "Game"), 0, 0, false, [], "", false));

        // The exclusions come from the Exclude_Unity.txt list that AppHome copied into Resources.
        services.GetRequiredService<IStorageExclusionsLocal>().SetExclude(token, "Unity", "");

        // Rows with an empty ExcludedFolder are skipped, and the project is found through its user
        // token.
        DataTable rules = services.GetRequiredService<IDataAccessor>().Retrieve(new DataRequest(
            "SELECT ExcludedFolder FROM zp_Projects_Exclusions WHERE ExcludedFolder <> '' AND ProjectID IN " +
            "(SELECT ProjectID FROM zp_Projects WHERE ProjectUserToken = $token)",
            [new DataParameter { Key = "$token", Value = token }])).Tables[0];
        // The comparison is in order, so the rows must come back in the list's order.
        Assert.Equal(["Library", "Temp", "Obj", "Logs", "UserSettings", "Build"], rules.Rows.Cast<DataRow>().Select(row => row[0].ToString()));
    }
}
