using System.Data;
using GalmeFen.Extensions;
using GalmeFen.Helper;
using GalmeFen.Language;
using GalmeFen.Models;
using GalmeFen.Product;
using GalmeFen.Projects;
using GalmeFen.Storage;
using GalroRel.Extensions;
using LorraLix.Data;
using LorraLix.DataAccess;
using LorraLix.Extensions;
using Microsoft.Extensions.DependencyInjection;
using SolraVik.Extensions;

namespace Pelmerex.Tests;

/// <summary>
/// The package database and files as the app's start leaves them (fresh copies under the program's
/// folder in a temporary home), through the services as MauiProgram registers them.
/// </summary>
public class DatabaseTests : IDisposable
{
    static readonly string[] HomeVariables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME"];
    readonly Dictionary<string, string> _savedHome = HomeVariables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
    readonly string _home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly string _databasePath;

    public DatabaseTests()
    {
        // GetFolderPath answers "" for a folder that does not exist, so both are made first.
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_home, ".local", "share")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_home, ".config")).FullName);
        string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenroNia");
        _databasePath = Path.Combine(appFolder, "PelmerexDB", "PelmerexData.db");
        Directory.CreateDirectory(Path.GetDirectoryName(_databasePath));
        Directory.CreateDirectory(Path.Combine(appFolder, "Resources"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "PelmerexData.db"), _databasePath);
        foreach (string file in new[] { "eula.html", "Exclude_Unity.txt" })
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(appFolder, "Resources", file));
        }
    }

    public void Dispose()
    {
        foreach (var (name, value) in _savedHome)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
        Directory.Delete(_home, true);
    }

    ServiceProvider Services()
    {
        var services = new ServiceCollection();
        services.AddHttpClient();
        services.AddPelmerexSettings();
        services.AddGalmeFen(_databasePath);
        services.AddGalroRel(_databasePath);
        services.AddSolraVik();
        return services.BuildServiceProvider();
    }

    [Fact]
    public void SettingsLoadFromAFreshCopyWithADeviceTokenThatStays()
    {
        var settings = Services().GetRequiredService<ISettingsLoader>().LoadSettings();

        Assert.Equal("E517ABE6-51E2-4E63-ACE1-65DCBAA59024", settings.VersionToken);
        Assert.Equal("http://127.0.0.1:5080/PelmerexService/PelmerexService.asmx", settings.WebserviceConnection.EndPoint);
        Assert.EndsWith("PelmerexStatus/PelmerexStatus.asmx", settings.StatusWebserviceConnection.EndPoint);
        Assert.Equal("", settings.EULA);
        Assert.Matches("^[0-9A-F]{32}$", settings.DeviceToken);
        Assert.Equal(settings.DeviceToken, Services().GetRequiredService<ISettingsLoader>().LoadSettings().DeviceToken);
    }

    [Fact]
    public async Task TheEulaAgreementIsStoredInTheSettings()
    {
        var services = Services();
        await services.GetRequiredService<IEULA>().AgreeAsync();

        Assert.True(DateTime.TryParse(services.GetRequiredService<ISettingsLoader>().LoadSettings().EULA, out _));
    }

    [Fact]
    public void DisplayTextComesFromTheLanguageAndAMissingTagGivesItsMarker()
    {
        var language = Services().GetRequiredService<IUILanguage>();

        Assert.Equal("Log in", language.GetDisplayText("Main_Button_Login"));
        Assert.Equal("#~#NOLABELSET_No_Such_Tag#~#", language.GetDisplayText("No_Such_Tag"));
    }

    [Fact]
    public void AUnityProjectGetsTheFolderExclusionsOfTheCopiedList()
    {
        var services = Services();
        string token = Guid.NewGuid().ToString().ToUpper();
        services.GetRequiredService<IProjectRegisterLocal>().Register(new ProjectCreateModel(token, Guid.NewGuid().ToString(),
            Guid.NewGuid().ToString(), "Game", ProjectTypes.Unity, true, Path.Combine(_home, "Game"), 0, 0, false, [], "", false));

        services.GetRequiredService<IStorageExclusionsLocal>().SetExclude(token, "Unity", "");

        DataTable rules = services.GetRequiredService<IDataAccessor>().Retrieve(new DataRequest(
            "SELECT ExcludedFolder FROM zp_Projects_Exclusions WHERE ExcludedFolder <> '' AND ProjectID IN " +
            "(SELECT ProjectID FROM zp_Projects WHERE ProjectUserToken = $token)",
            [new DataParameter { Key = "$token", Value = token }])).Tables[0];
        Assert.Equal(["Library", "Temp", "Obj", "Logs", "UserSettings", "Build"], rules.Rows.Cast<DataRow>().Select(row => row[0].ToString()));
    }
}
