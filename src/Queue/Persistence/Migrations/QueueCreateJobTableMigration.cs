/*
 * Creates the log entry table from SyncLogEntryDto only when no table named by the queue's
 * LogTable setting exists, so rerunning leaves an existing table untouched.
 */
using Umbraco.Cms.Infrastructure.Migrations;

using uSync.Expansions.Core.Queue.Persistence.Models;

namespace uSync.Expansions.Core.Queue.Persistence.Migrations;

internal class QueueCreateJobTableMigration : MigrationBase
{
    public QueueCreateJobTableMigration(IMigrationContext context)
        : base(context)
    { }

    protected override void Migrate()
    {
        if (!TableExists(uSyncExpansions.Queue.LogTable))
        {
            Create.Table<SyncLogEntryDto>(false).Do();
        }
    }
}
