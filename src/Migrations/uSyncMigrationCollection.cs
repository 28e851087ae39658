using System.Collections.Generic;

using Umbraco.Cms.Core.Composing;

namespace uSync.Expansions.Core.Migrations;

/// <summary>
///  Collection class that store the migration plans.
/// </summary>
public class uSyncMigrationCollection : BuilderCollectionBase<uSyncMigrationPlan>
{
    /// <inheritdoc />
    public uSyncMigrationCollection(System.Func<IEnumerable<uSyncMigrationPlan>> items)
        : base(items)
    { }
}
