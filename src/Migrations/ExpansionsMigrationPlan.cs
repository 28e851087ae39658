using Umbraco.Cms.Infrastructure.Migrations;

using uSync.Expansions.Core.Cache;

namespace uSync.Expansions.Core.Migrations;

/// <summary>
///  Migration plan for the uSync Complete expansions.
/// </summary>
public class ExpansionsMigrationPlan : uSyncMigrationPlan
{
    /// <summary>
    ///  Middleware expansions
    /// </summary>
    public ExpansionsMigrationPlan() : base("uSyncComplete")
    {
        // Steps run in order from the empty start state; each GUID is a stored state, so existing
        // ones must stay unchanged.
        From(string.Empty)
            .To<uSyncRegisterMigration>("3C05E97A-080F-4130-B891-681863FE03E7")
            .To<PostCultureClearCacheMigration>("47B46192-773B-4809-B1F4-66AEEE0C67BF");
    }
}
