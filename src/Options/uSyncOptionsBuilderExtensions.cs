using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.DependencyInjection;

using uSync.Expansions.Core.Migrations;

namespace uSync.Expansions.Core.Options;

/// <summary>
///  Builder extensions for the uSync options database.
/// </summary>
/// <remarks>
///  This allows stuff like cloud to store extra state.
/// </remarks>
public static class uSyncOptionsBuilderExtensions
{
    /// <summary>
    ///  Add the uSync options tables (and migrations) to the builder.
    /// </summary>
    public static IUmbracoBuilder AdduSyncOptionsTable(this IUmbracoBuilder builder)
    {
        // register services
        builder.Services.AddSingleton<uSyncOptionsRepo>();
        // The repo keeps no database state and resolves the ambient scope on each call, so one
        // shared instance serves all callers.
        builder.Services.AddSingleton<IuSyncOptionsService, uSyncOptionsService>();

        // register migrations
        builder.uSyncMigrations()
            .Append<uSyncOptionsMigrationPlan>();

        return builder;
    }
}
