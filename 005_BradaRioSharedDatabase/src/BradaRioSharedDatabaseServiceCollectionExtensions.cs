/*
 * Registers the options bound from the "Database" configuration section, the database and both
 * repositories as singletons, so the settings and events stores share one LiteDB instance.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BradaRio.Shared.Database;

public static class BradaRioSharedDatabaseServiceCollectionExtensions
{
    public static void AddBradaRioSharedDatabase(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<DatabaseOptions>(configuration.GetSection("Database"));
        services.AddSingleton<IDatabase, Database>();
        services.AddSingleton<ISettingsRepository, SettingsRepository>();
        services.AddSingleton<IEventsRepository, EventsRepository>();
    }
}
