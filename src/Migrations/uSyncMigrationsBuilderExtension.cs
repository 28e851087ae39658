using Umbraco.Cms.Core.DependencyInjection;

namespace uSync.Expansions.Core.Migrations;
/// <summary>
///  umbraco builder that adds support for registering migrations.
/// </summary>
public static class uSyncMigrationsBuilderExtension
{
    /// <summary>
    ///  register a new uSyncMigration with the plans.
    /// </summary>
    public static uSyncMigrationCollectionBuilder uSyncMigrations(this IUmbracoBuilder builder)
        => builder.WithCollectionBuilder<uSyncMigrationCollectionBuilder>();
}
