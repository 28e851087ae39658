using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations;

namespace uSync.Expansions.Core.Options;

/// <summary>
///  Migration that creates the uSync Options table.
/// </summary>
public class uSyncOptionsCreateOptionsMigration : MigrationBase
{
    /// <summary>
    ///  Constructor for the options migration.
    /// </summary>
    public uSyncOptionsCreateOptionsMigration(IMigrationContext context)
        : base(context)
    {
    }


    /// <inheritdoc />
    protected override void Migrate()
    {
        // Guarded so the step does nothing when the table already exists; the name must match the
        // TableName on uSyncOptionValue.
        if (!TableExists(uSyncOptions.TableName))
        {
            Create.Table<uSyncOptionValue>().Do();
        }
    }
}
