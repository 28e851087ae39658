// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.IMigrationContext (Infrastructure is not served on NuGet):
// what a running migration works on.
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Migrations;

public interface IMigrationContext
{
    /// <summary>The plan being executed.</summary>
    MigrationPlan Plan { get; }

    /// <summary>The database of the scope the migration runs in.</summary>
    IUmbracoDatabase Database { get; }

    ILogger<IMigrationContext> Logger { get; }
}
