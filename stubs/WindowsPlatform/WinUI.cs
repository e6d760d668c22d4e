// Stand-ins for the WinUI parts of MAUI's Windows build that the UI calls: the OnLaunched lifecycle hook
// (events.AddWindows(windows => windows.OnLaunched(...))) and the window types used to bring the window
// to the front. There is no WinUI here. AddWindows/OnLaunched keep the delegate in MAUI's
// ILifecycleEventService under "OnLaunched", as MAUI does on Windows, so a host that plays the platform
// can raise the launch with the command line:
//   services.GetRequiredService<ILifecycleEventService>().InvokeEvents<WindowsLifecycle.OnLaunched>(
//       nameof(WindowsLifecycle.OnLaunched), launched => launched(null, new LaunchActivatedEventArgs(arguments)));
// No platform window exists, so a PlatformView is never a Microsoft.UI.Xaml.Window.
namespace Microsoft.Maui.LifecycleEvents
{
    public static class WindowsLifecycle
    {
        public delegate void OnLaunched(Microsoft.UI.Xaml.Application application, Microsoft.UI.Xaml.LaunchActivatedEventArgs args);
    }

    public interface IWindowsLifecycleBuilder : ILifecycleBuilder
    {
    }

    public static class WindowsLifecycleExtensions
    {
        public static ILifecycleBuilder AddWindows(this ILifecycleBuilder builder, Action<IWindowsLifecycleBuilder> configureDelegate)
        {
            configureDelegate(new WindowsLifecycleBuilder(builder));
            return builder;
        }

        public static IWindowsLifecycleBuilder OnLaunched(this IWindowsLifecycleBuilder lifecycle, WindowsLifecycle.OnLaunched del)
        {
            lifecycle.AddEvent(nameof(WindowsLifecycle.OnLaunched), del);
            return lifecycle;
        }

        private class WindowsLifecycleBuilder(ILifecycleBuilder builder) : IWindowsLifecycleBuilder
        {
            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => builder.AddEvent(eventName, action);
        }
    }
}

namespace Microsoft.UI.Xaml
{
    public class Application
    {
    }

    public class LaunchActivatedEventArgs(string arguments)
    {
        public string Arguments { get; } = arguments;
    }

    public class Window
    {
    }
}

namespace WinRT.Interop
{
    public static class WindowNative
    {
        public static IntPtr GetWindowHandle(object target) => IntPtr.Zero;
    }
}
