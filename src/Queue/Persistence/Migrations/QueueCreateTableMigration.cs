/*
 * Creates the queue table from QueuedItemDto only when no table named by the queue's QueueTable
 * setting exists, so rerunning leaves an existing table untouched.
 */
using Umbraco.Cms.Infrastructure.Migrations;

using uSync.Expansions.Core.Queue.Persistence.Models;

namespace uSync.Expansions.Core.Queue.Persistence.Migrations;

internal class QueueCreateTableMigration : MigrationBase
{
    public QueueCreateTableMigration(IMigrationContext context)
        : base(context)
    { }

    protected override void Migrate()
    {
        if (!TableExists(uSyncExpansions.Queue.QueueTable))
        {
            Create.Table<QueuedItemDto>(false).Do();
        }
    }
}
