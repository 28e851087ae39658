using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations;

namespace uSync.Expansions.Core.Migrations;

/// <summary>
///  Base class for uSync migrations plans.
/// </summary>
public abstract class uSyncMigrationPlan : MigrationPlan
{
    /// <summary>
    ///  should the migration plan run before everythign else.
    /// </summary>
    public bool IsEarly { get; set; }

    /// <summary>
    ///  uSync Migration plan.
    /// </summary>
    protected uSyncMigrationPlan(string name) : base(name) { }
}
