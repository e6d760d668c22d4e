using EvleLia;
using EvleLia.Host;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Pelmerex.Tests;

/// <summary>
/// The app as the program starts it, over a temporary home: MauiProgram.CreateMauiApp, the App from its services
/// (whose constructor copies the package files), and the window App.CreateWindow makes, opened as the host opens it. One per test process,
/// because MauiProgram's pipe allows one instance.
/// </summary>
public sealed class AppFixture : IDisposable
{
    // TMPDIR too: MauiProgram's pipe is a socket in the temporary folder, kept to this process.
    static readonly string[] HomeVariables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "TMPDIR"];
    readonly Dictionary<string, string> _savedHome = HomeVariables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
    readonly string _home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public MauiApp MauiApp { get; }
    public Window Window { get; }

    public AppFixture()
    {
        // GetFolderPath answers "" for a folder that does not exist, so both are made first.
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(_home, ".local", "share")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_home, ".config")).FullName);
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(_home, "tmp")).FullName);
        MauiApp = MauiProgram.CreateMauiApp();
        Window = Program.OpenWindow(MauiApp);
    }

    /// <summary>The page that the Shell's content for the route creates (the same page on each call).</summary>
    public T Page<T>(string route) where T : Page
    {
        ShellContent content = ((Shell)Window.Page).Items.SelectMany(item => item.Items).SelectMany(section => section.Items).Single(c => c.Route == route);
        return (T)((IShellContentController)content).GetOrCreateContent();
    }

    public void Dispose()
    {
        foreach (var (name, value) in _savedHome)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
        try { Directory.Delete(_home, true); } catch (IOException) { }
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
