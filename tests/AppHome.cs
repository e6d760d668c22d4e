using GalmeFen.Extensions;
using GalroRel.Extensions;
using LorraLix.Extensions;
using Microsoft.Extensions.DependencyInjection;
using SolraVik.Extensions;

namespace Pelmerex.Tests;

/// <summary>
/// A temporary home with the package database and files copied where the app's start leaves them,
/// and the services as MauiProgram registers them.
/// </summary>
public abstract class AppHome : IDisposable
{
    static readonly string[] HomeVariables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME"];
    readonly Dictionary<string, string> _savedHome = HomeVariables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
    protected readonly string _home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    protected readonly string _databasePath;

    protected AppHome()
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

    /// <summary>The services over the home's database, or over another device's copy of it.</summary>
    protected ServiceProvider Services(string databasePath = null)
    {
        databasePath ??= _databasePath;
        var services = new ServiceCollection();
        services.AddHttpClient();
        services.AddPelmerexSettings();
        services.AddGalmeFen(databasePath);
        services.AddGalroRel(databasePath);
        services.AddSolraVik();
        return services.BuildServiceProvider();
    }
}
