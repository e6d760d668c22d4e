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
        // A changed bound value and an animation go through a dispatcher, which a platform gives.
        Microsoft.Maui.Dispatching.DispatcherProvider.SetCurrent(new TestDispatcher());
        MauiApp = MauiProgram.CreateMauiApp();
        IApplication app = MauiApp.Services.GetRequiredService<IApplication>();
        IPlatformApplication.Current = new TestPlatformApplication(MauiApp.Services, app);
        var context = new MauiContext(MauiApp.Services);
        // The Shell creates its pages, and a page animates, with the services of the app's and the window's
        // handlers, as a platform's handlers give them.
        app.Handler = new TestHandler<IApplication>(context);
        Window = (Window)app.CreateWindow(new ActivationState(context));
        Window.Handler = new TestHandler<IWindow>(context);
    }

    IShellContentController Content(string route) =>
        ((Shell)Window.Page).Items.SelectMany(item => item.Items).SelectMany(section => section.Items).Single(c => c.Route == route);

    /// <summary>The page that the Shell's content for the route creates (the same page on each call).</summary>
    public T Page<T>(string route) where T : Page => (T)Content(route).GetOrCreateContent();

    public bool HasPage(string route) => Content(route).Page is not null;

    public void Dispose()
    {
        // The main page's constructor started the background engine and its threads; its Unloaded handler would stop them.
        if (Content("MainPage").Page is MainPage mainPage)
        {
            typeof(MainPage).GetMethod("StopInternalProcesses", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(mainPage, null);
        }
        foreach (var (name, value) in _savedHome)
        {
            Environment.SetEnvironmentVariable(name, value);
        }
        try { Directory.Delete(_home, true); } catch (IOException) { }
    }

    sealed class TestHandler<T> : Microsoft.Maui.Handlers.ElementHandler<T, object> where T : class, IElement
    {
        public TestHandler(IMauiContext context) : base(ElementMapper) => SetMauiContext(context);
        protected override object CreatePlatformElement() => new();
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
