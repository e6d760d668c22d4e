// Stand-in for the platform's start of the app. On Windows a WinUI application (MAUI's
// MauiWinUIApplication) starts it, with a single-instance check before it; neither is here. This
// host does their part and no more. A second start hands its arguments to the running one over the
// named pipe that MauiProgram listens on, and ends. The first builds the app through
// MauiProgram.CreateMauiApp(), makes it the current platform application, creates its window and
// the page its Shell routes to, raises the launch hook with the command line, and runs until
// Ctrl+C or SIGTERM; then it closes the window, whose page unloads as on the platform.
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using GalroRel;
using GalroRel.Models;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;

namespace EvleLia.Host;

/// <summary>
/// The current platform application, through which EvleLia.ServiceProvider finds the app's services.
/// </summary>
public class Program(IServiceProvider services) : IPlatformApplication
{
    // The pipe MauiProgram's server listens on (BuildData.PipeName).
    private const string PipeName = "D2915945-7A43-45E1-A1EC-3659A1229A36";

    public IServiceProvider Services => services;
    public IApplication Application => services.GetRequiredService<IApplication>();

    public static int Main(string[] args)
    {
        if (HandToRunningInstance(args))
        {
            Console.WriteLine("Handed to the running instance: " + string.Join(" ", args));
            return 0;
        }

        // This thread is the app's main thread: what MAUI dispatches to it runs here, in order.
        HostDispatcher dispatcher = new HostDispatcher();
        DispatcherProvider.SetCurrent(dispatcher);
        MauiApp mauiApp = MauiProgram.CreateMauiApp();
        // What the page's engine reports on file changes, from its start.
        mauiApp.Services.GetRequiredService<IWorkController>().FileWatchEvent += (sender, e) => Console.WriteLine(e switch
        {
            UploadDownloadEventArgs upDown => $"File watch: project {upDown.ProjectUserToken}: upload {upDown.UploadAmount?.ToString() ?? "unchanged"}, download {upDown.DownloadAmount?.ToString() ?? "unchanged"}",
            FullCheckEventArgs fullCheck => $"File watch: project {fullCheck.ProjectUserToken}: full check {(fullCheck.FullCheckRunning ? "running" : "done")}",
            _ => $"File watch: {e}"
        });
        Window window = OpenWindow(mauiApp);
        Shell shell = (Shell)window.Page;
        Page page = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        Console.WriteLine($"Page opened: {page.GetType().Name} ({shell.CurrentState.Location})");

        // The launch, after the window, as on the platform: MauiProgram reads the command line itself.
        mauiApp.Services.GetRequiredService<ILifecycleEventService>().InvokeEvents<WindowsLifecycle.OnLaunched>(
            nameof(WindowsLifecycle.OnLaunched), launched => launched(null, new Microsoft.UI.Xaml.LaunchActivatedEventArgs(string.Join(" ", args))));

        using CancellationTokenSource stop = new CancellationTokenSource();
        Action<PosixSignalContext> stopOnSignal = context =>
        {
            context.Cancel = true;
            stop.Cancel();
        };
        using PosixSignalRegistration interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, stopOnSignal);
        using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, stopOnSignal);
        dispatcher.Run(stop.Token);

        Console.WriteLine("Closing the window");
        CloseWindow(window);
        return 0;
    }

    /// <summary>
    /// The platform's closing of the window: its pages leave it, and MAUI raises their Unloaded.
    /// </summary>
    public static void CloseWindow(Window window)
    {
        ((IWindow)window).Deactivated();
        ((IWindow)window).Destroying();
        window.Page = null;
    }

    /// <summary>
    /// The platform's launch of the app: it becomes the current platform application, and it and the
    /// window that App.CreateWindow makes get their context through their handlers: the Shell creates
    /// its pages with the window's services, and animations find their manager in the app's.
    /// The window is then created and activated, as the platform shows it.
    /// </summary>
    public static Window OpenWindow(MauiApp mauiApp)
    {
        IPlatformApplication.Current = new Program(mauiApp.Services);
        MauiContext context = new MauiContext(mauiApp.Services);
        ApplicationHandler applicationHandler = new HostApplicationHandler();
        applicationHandler.SetMauiContext(context);
        ((Application)IPlatformApplication.Current.Application).Handler = applicationHandler;
        Window window = (Window)IPlatformApplication.Current.Application.CreateWindow(new ActivationState(context));
        WindowHandler windowHandler = new HostWindowHandler();
        windowHandler.SetMauiContext(context);
        window.Handler = windowHandler;
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        return window;
    }

    /// <summary>
    /// The platform's single-instance part: when a running instance listens on the pipe, the
    /// arguments go to it as MauiProgram's server reads them (a UInt16 count, then each string).
    /// </summary>
    public static bool HandToRunningInstance(string[] args)
    {
        using NamedPipeClientStream client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
        try
        {
            client.Connect(500);
        }
        catch (TimeoutException)
        {
            return false;
        }
        using BinaryWriter writer = new BinaryWriter(client);
        writer.Write((ushort)args.Length);
        foreach (string argument in args)
        {
            writer.Write(argument);
        }
        return true;
    }

    /// <summary>
    /// The main thread's dispatcher: Run carries out what is dispatched to it until stopped.
    /// </summary>
    private class HostDispatcher : IDispatcher, IDispatcherProvider
    {
        private readonly Thread _mainThread = Thread.CurrentThread;
        private readonly BlockingCollection<Action> _actions = [];

        public bool IsDispatchRequired => Thread.CurrentThread != _mainThread;

        public IDispatcher GetForCurrentThread() => IsDispatchRequired ? null : this;

        public bool Dispatch(Action action)
        {
            _actions.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public void Run(CancellationToken stop)
        {
            try
            {
                foreach (Action action in _actions.GetConsumingEnumerable(stop))
                {
                    action();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    // The platform application and window: no views here.
    private class HostApplicationHandler : ApplicationHandler
    {
        protected override object CreatePlatformElement() => new object();
    }

    private class HostWindowHandler : WindowHandler
    {
        protected override object CreatePlatformElement() => new object();
    }
}
