/*
 * Registers the library's services into a Microsoft dependency injection container, grouped by
 * concern: settings, device data, encryption, a storage back end, and the SOAP web service
 * pipeline. Each method returns the same collection so that calls can be chained. The three
 * storage methods each register the same sleeper and logger alongside their own processor and
 * accessor. Calling more than one of them adds duplicate registrations, and resolving a single
 * service then yields the last one registered.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using LorraLix.DataAccess;
using LorraLix.ExternalAccess;
using LorraLix.Platforms.Windows;
using System.Data.Common;
using LorraLix.Exceptions;
using LorraLix.Encryption;
using LorraLix.Logging;
using LorraLix.Threading;

namespace LorraLix.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddPelmerexSettings(this IServiceCollection services)
        {
            services.AddSingleton<Data.ISettingsLoader, Data.SettingsLoader>();
            return services;
        }

        public static IServiceCollection AddDeviceData(this IServiceCollection services)
        {
            services.AddSingleton<Data.IDeviceTokenRetriever, Data.DeviceTokenRetriever>();
            services.AddSingleton<Data.IDeviceTokenStore, Data.DeviceTokenStore>();
            // The Windows token generator asks WMI (System.Management), so other systems get their own
            // generator; the Windows GetDeviceDetails falls back to "UNKNOWN" where WMI is missing.
            if (OperatingSystem.IsWindows())
                services.AddSingleton<Data.IDeviceTokenGenerator, DeviceTokenGenerator>();
            else
                services.AddSingleton<Data.IDeviceTokenGenerator, Platforms.MacCatalyst.DeviceTokenGenerator>();
            services.AddSingleton<Data.IGetDeviceDetails, GetDeviceDetails>();
            return services;
        }

        public static IServiceCollection AddAESEncryption(this IServiceCollection services)
        {
            services.AddSingleton<IGenerateEntropy, Entropy256Bits>();
            // Transient, so every consumer gets its own EncryptAES instance. A key set through
            // SetEncryptionKey on one instance, as DeviceTokenGenerator does, is not seen by any
            // other instance.
            services.AddTransient<IEncryption, EncryptAES>();
            return services;
        }

        public static IServiceCollection AddSQLite(this IServiceCollection services, string databasePath)
        {
            services.AddSingleton<IThreadSleeper, ThreadSleep>();
            // Built through a factory because EventLogger needs a name; every message logged
            // through this instance is prefixed with "LorraLix".
            services.AddSingleton<ILogger>(x => new EventLogger("LorraLix"));
            // The lambda captures databasePath. The container calls it on the first resolution of
            // IDataProcessor and reuses that single instance afterwards.
            services.AddSingleton<IDataProcessor>(x => new SQLiteProcess(databasePath));
            services.AddSingleton<IDataAccessor, SQLiteAccessRetry>();

            return services;
        }

        /// <summary>
        /// Same as the overload above, except that SQLiteProcess is created with its parameterless
        /// constructor.
        /// </summary>
        public static IServiceCollection AddSQLite(this IServiceCollection services)
        {
            services.AddSingleton<IThreadSleeper, ThreadSleep>();
            services.AddSingleton<ILogger>(x => new EventLogger("LorraLix"));
            services.AddSingleton<IDataProcessor>(x => new SQLiteProcess());
            services.AddSingleton<IDataAccessor, SQLiteAccessRetry>();
            return services;
        }

        public static IServiceCollection AddMSSQL(this IServiceCollection services, Dictionary<string, string> connectionStrings)
        {
            services.AddSingleton<IThreadSleeper, ThreadSleep>();
            services.AddSingleton<ILogger>(x => new EventLogger("LorraLix"));
            // The processor receives the caller's connectionStrings dictionary as given.
            services.AddSingleton<IDataProcessor>(x => new MSSQLProcess(connectionStrings));
            services.AddSingleton<IDataAccessor, MSSQLAccessRetry>();
            return services;
        }

        /// <summary>
        /// CreatePOSTRequest needs an IHttpClientFactory, which none of these methods register. The
        /// host must add one before ExternalAccessor can be resolved.
        /// </summary>
        public static IServiceCollection AddWebservices(this IServiceCollection services)
        {
            services.AddSingleton<IWebRequest, CreatePOSTRequest>();
            services.AddSingleton<IWebRequsetInvoker, InvokeWebRequest>();
            services.AddSingleton<IWebReponseRetriever, RetrieveXmlWebResponse>();
            services.AddSingleton<IExternalAccessor, ExternalAccessor>();
            return services;
        }
    }
}
