// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.MigrationContext (Infrastructure is not served on NuGet).
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Migrations;

internal class MigrationContext : IMigrationContext
{
    public MigrationContext(MigrationPlan plan, IUmbracoDatabase database, ILogger<IMigrationContext> logger)
    {
        Plan = plan;
        Database = database;
        Logger = logger;
    }

    public MigrationPlan Plan { get; }

    public IUmbracoDatabase Database { get; }

    public ILogger<IMigrationContext> Logger { get; }
}
