using Umbraco.Cms.Core.Composing;

namespace uSync.Expansions.Core.Migrations;

/// <summary>
///  collection builder that accepts the migration plans.
/// </summary>
public class uSyncMigrationCollectionBuilder : OrderedCollectionBuilderBase<uSyncMigrationCollectionBuilder, uSyncMigrationCollection, uSyncMigrationPlan>
{
    /// <inheritdoc />
    protected override uSyncMigrationCollectionBuilder This => this;
}
