/*
 * Registers the installed-modules lookup with dependency injection, so all consumers share one
 * instance.
 */
using BradaRio.Shared.Modules.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BradaRio.Shared.Modules
{
    public static class BradaRioSharedModulesServiceCollectionExtensions
    {
        public static void AddBradaRioSharedModules(this IServiceCollection services)
        {
            // One instance suffices: the provider keeps no state.
            services.AddSingleton<IInstalledModulesProvider, InstalledModulesProvider>();
        }
    }
}
