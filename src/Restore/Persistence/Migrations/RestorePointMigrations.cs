/*
 * Creates the restore point table through a one-step migration plan named "uSyncComplete-Restore".
 * The single step is "create-restore-table-1.0".
 */
using Umbraco.Cms.Infrastructure.Migrations;

using uSync.Expansions.Core.Migrations;
using uSync.Expansions.Core.Restore.Persistence.Models;

using static Umbraco.Cms.Core.Constants;

namespace uSync.Expansions.Core.Restore.Persistence.Migrations;

internal class RestorePointMigration(IMigrationContext context) : MigrationBase(context)
{
    protected override void Migrate()
    {
        // The existence check lets the step run against a database that already has the table
        // without failing.
        if (!TableExists(RestorePointDto.RestoreTableName))
        {
            Create.Table<RestorePointDto>().Do();
        }
    }
}

internal class RestorePointPlan : uSyncMigrationPlan
{
    public RestorePointPlan() : base("uSyncComplete-Restore")
    {
        From(string.Empty)
            .To<RestorePointMigration>("create-restore-table-1.0");
    }
}
