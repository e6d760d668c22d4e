/*
 * Registers the updater's steps, the database script runner and the public update entry point as
 * singletons, so each is one shared instance for the container's lifetime. Resolving
 * IUpdateProcessor pulls the other steps in through its constructor. The caller must also register
 * IDataAccessor, IExternalAccessor and IStringToDataSet, or those constructors cannot be resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using SolraVik.Updater.Process;
using SolraVik.Updater.Resources;


namespace SolraVik.Extensions
{
    /// <summary>
    /// Extension Methods for IServiceCollection
    /// </summary>
    public static class ServiceCollectionExtensions
    {

        /// <summary>
        /// Handles IServiceCollection interface expansion for Solravik module
        /// </summary>
        /// <param name="services">Service Collection</param>
        /// <returns>IServiceCollection</returns>
        public static IServiceCollection AddSolraVik(this IServiceCollection services)
        {
            // proc
            services.AddSingleton<IManifestRetriever, ManifestRetriever>();
            // Singletons are shared across update runs, so these classes must not keep state
            // between runs; the ones shown keep only their injected dependencies.
            services.AddSingleton<IPatchRetriever, PatchRetriever>();
            services.AddSingleton<IResourcesProcessor, ResourcesProcessor>();
            services.AddSingleton<ICoreProcessor, CoreProcessor>();
            services.AddSingleton<IPatchFinaliser, PatchFinaliser>();
            services.AddSingleton<ICleanup, Cleanup>();

            // resx
            services.AddSingleton<IDatabaseData, DatabaseData>();

            // public facing
            services.AddSingleton<IUpdateProcessor, UpdateProcessor>();
            
            return services;
        }

    }
}
