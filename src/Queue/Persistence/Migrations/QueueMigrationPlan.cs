/*
 * Defines the queue migration plan: starting from an empty state, it creates the queue table
 * first, then the log entry table.
 */
using uSync.Expansions.Core.Migrations;

namespace uSync.Expansions.Core.Queue.Persistence.Migrations;
internal class QueueMigrationPlan : uSyncMigrationPlan
{
    public QueueMigrationPlan() : base("uSyncComplete-Queue")
    {
        From(string.Empty)
            .To<QueueCreateTableMigration>("create-queue-table-1.0")
            .To<QueueCreateJobTableMigration>("create-audit-table-1.0");
    }
}
