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
        // A changed bound value and an animation go through a dispatcher, which a platform gives; with no main
        // loop here, each call runs at once.
        Microsoft.Maui.Dispatching.DispatcherProvider.SetCurrent(new TestDispatcher());
        MauiApp = MauiProgram.CreateMauiApp();
        Window = Program.OpenWindow(MauiApp);
    }

    IShellContentController Content(string route) =>
        ((Shell)Window.Page).Items.SelectMany(item => item.Items).SelectMany(section => section.Items).Single(c => c.Route == route);

    /// <summary>The page that the Shell's content for the route creates (the same page on each call).</summary>
    public T Page<T>(string route) where T : Page => (T)Content(route).GetOrCreateContent();

    public bool HasPage(string route) => Content(route).Page is not null;

    public void Dispose()
    {
        // The window closes as the host closes it: a main page that was made stops, on Unloaded, the background
        // engine and threads its constructor started.
        Program.CloseWindow(Window);
        foreach (var (name, value) in _savedHome)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
        try { Directory.Delete(_home, true); } catch (IOException) { }
    }

    /// <summary>Runs each call at once, on the caller's thread.</summary>
    sealed class TestDispatcher : Microsoft.Maui.Dispatching.IDispatcher, Microsoft.Maui.Dispatching.IDispatcherProvider
    {
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
        public Microsoft.Maui.Dispatching.IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public Microsoft.Maui.Dispatching.IDispatcher GetForCurrentThread() => this;
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
