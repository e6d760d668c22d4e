using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;

namespace EvleLia
{
    public static class ServiceProvider
    {
        public static TService GetService<TService>()
            => Current.GetService<TService>();

        public static IServiceProvider Current =>
#if WINDOWS10_0_17763_0_OR_GREATER
            MauiWinUIApplication.Current.Services;
#elif ANDROID
			MauiApplication.Current.Services;
#elif IOS || MACCATALYST
			MauiUIApplicationDelegate.Current.Services;
#else
			IPlatformApplication.Current?.Services;
		#endif
    }
}
