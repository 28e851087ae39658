using uSync.Expansions.Core.Migrations;

namespace uSync.Expansions.Core.Options;

/// <summary>
///  Migration plan for the uSync Options repo.
/// </summary>
public class uSyncOptionsMigrationPlan : uSyncMigrationPlan
{
    /// <summary>
    ///  create new uSync options repo migration plan.
    /// </summary>
    public uSyncOptionsMigrationPlan()
        : base("uSyncOptions")
    {
        // Early plans are run by uSyncExpansionsEarlyMigrationHandler; the core handler skips
        // them.
        IsEarly = true;

        From(string.Empty)
            .To<uSyncOptionsCreateOptionsMigration>("2C42CF7D-358A-40C5-B308-BA22C39E8A23");
    }
}
