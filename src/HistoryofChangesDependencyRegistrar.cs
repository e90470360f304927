using MelveVo.Plugin.Misc.HistoryofChanges.Data;
using MelveVo.Plugin.Misc.HistoryofChanges.Factories;
using MelveVo.Plugin.Misc.HistoryofChanges.Services;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;

namespace MelveVo.Plugin.Misc.HistoryofChanges
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class HistoryofChangesDependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="appSettings">App settings</param>
        public virtual void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings)
        {
            // Scoped lifetimes give one instance per request scope.
            services.AddScoped<IHistoryofChangesService, HistoryofChangesService>();
            services.AddScoped<IHistoryofChangesModelFactory, HistoryofChangesModelFactory>();
            services.AddScoped<IHistoryofChangesEmailService, HistoryofChangesEmailService>();
            // Open generic registration: every IRepository<T> resolved after this registrar runs
            // gets HistoryEfRepository<T>, so data access through the repository passes through
            // it. With Microsoft.Extensions.DependencyInjection the last registration wins for
            // single resolution, so this relies on Order 10 placing it after the standard
            // repository registration.
            services.AddScoped(typeof(IRepository<>), typeof(HistoryEfRepository<>));
        }

        /// <summary>
        /// Order of this dependency registrar implementation
        /// </summary>
        public int Order => 10;
    }
}
