using EvleLia;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Pelmerex.Tests;

/// <summary>
/// The app as the program starts it, over a temporary home: MauiProgram.CreateMauiApp, the App from its services
/// (whose constructor copies the package files), and the window App.CreateWindow makes. One per test process,
/// because MauiProgram's pipe allows one instance.
/// </summary>
public sealed class AppFixture : IDisposable
{
    static readonly string[] HomeVariables = ["HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME"];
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
        MauiApp = MauiProgram.CreateMauiApp();
        IApplication app = MauiApp.Services.GetRequiredService<IApplication>();
        IPlatformApplication.Current = new TestPlatformApplication(MauiApp.Services, app);
        var context = new MauiContext(MauiApp.Services);
        Window = (Window)app.CreateWindow(new ActivationState(context));
        // The Shell creates its pages with the services of the window's handler, as a platform's window gives them.
        var handler = new TestWindowHandler();
        handler.SetMauiContext(context);
        Window.Handler = handler;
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

    sealed class TestWindowHandler() : Microsoft.Maui.Handlers.ElementHandler<IWindow, object>(ElementMapper)
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>What a platform's host gives MAUI: the app's services, which EvleLia.ServiceProvider reads.</summary>
    sealed class TestPlatformApplication(IServiceProvider services, IApplication application) : IPlatformApplication
    {
        public IServiceProvider Services => services;
        public IApplication Application => application;
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
