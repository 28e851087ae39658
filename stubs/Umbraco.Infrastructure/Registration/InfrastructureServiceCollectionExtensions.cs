// Registration of the stand-ins for Umbraco 13's Infrastructure parts (Infrastructure is not served on NuGet), for the
// host stand-in to call once: SQLite database factory, scopes, key-value store, migrations, background work.
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.HostedServices;
using Umbraco.Cms.Infrastructure.Migrations;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Cms.Infrastructure.Services;
using Umbraco.Extensions;

namespace Stubs.Infrastructure;

public static class InfrastructureServiceCollectionExtensions
{
    private const string DataDirectoryPlaceholder = "|DataDirectory|";

    /// <summary>
    /// Registers the Infrastructure stand-ins on one SQLite database file.
    /// </summary>
    /// <param name="connectionString">
    /// A Microsoft.Data.Sqlite connection string naming a file, as Umbraco's umbracoDbDSN, e.g.
    /// "Data Source=|DataDirectory|/Umbraco.sqlite.db;Cache=Shared;Foreign Keys=True;Pooling=True".
    /// "Default Timeout" (seconds, default 30) is how long a scope waits for another scope's write lock.
    /// </param>
    /// <param name="dataDirectory">What |DataDirectory| stands for (made if missing), e.g. the site's umbraco/Data folder.</param>
    public static IServiceCollection AddUmbracoInfrastructureStandIns(this IServiceCollection services, string connectionString, string dataDirectory)
    {
        var resolved = ResolveConnectionString(connectionString, dataDirectory);

        services.AddUnique<IUmbracoDatabaseFactory>(_ => new UmbracoDatabaseFactory(resolved));
        services.AddUnique<ISqlContext>(sp => sp.GetRequiredService<IUmbracoDatabaseFactory>().SqlContext);
        services.AddMultipleUnique<ICoreScopeProvider, IScopeAccessor, ScopeProvider>();
        services.AddUnique<IKeyValueService, KeyValueService>();
        services.AddUnique<IMigrationPlanExecutor, MigrationPlanExecutor>();
        services.AddUnique<IBackgroundTaskQueue, BackgroundTaskQueue>();
        services.AddHostedService<QueuedHostedService>();

        return services;
    }

    /// <summary>Puts the full data directory in place of |DataDirectory| and makes the database file's folder.</summary>
    private static string ResolveConnectionString(string connectionString, string dataDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(connectionString);
        ArgumentException.ThrowIfNullOrWhiteSpace(dataDirectory);

        var fullDataDirectory = Path.GetFullPath(dataDirectory);
        Directory.CreateDirectory(fullDataDirectory);

        var builder = new SqliteConnectionStringBuilder(
            connectionString.Replace(DataDirectoryPlaceholder, fullDataDirectory, StringComparison.OrdinalIgnoreCase));
        if (string.IsNullOrWhiteSpace(builder.DataSource) || builder.DataSource == ":memory:"
            || builder.Mode == SqliteOpenMode.Memory)
        {
            throw new ArgumentException("The connection string must name a database file.", nameof(connectionString));
        }

        builder.DataSource = Path.GetFullPath(builder.DataSource);
        var folder = Path.GetDirectoryName(builder.DataSource);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        return builder.ConnectionString;
    }
}
