// Stand-in for the sync library's uSync.BackOffice.Models namespace (not available here): the
// add-on page description, and the collection of those found in the loaded assemblies.
using Umbraco.Cms.Core.Composing;

namespace uSync.BackOffice.Models;

/// <summary>
///  An add-on: its page in the sync dashboard.
/// </summary>
public interface ISyncAddOn
{
    string Alias { get; }
    string Name { get; }
    string Version { get; }
    string Icon { get; }
    string View { get; }
    string DisplayName { get; }
    int SortOrder { get; }
}

public class SyncAddOnCollectionBuilder
    : LazyCollectionBuilderBase<SyncAddOnCollectionBuilder, SyncAddOnCollection, ISyncAddOn>
{
    protected override SyncAddOnCollectionBuilder This => this;
}

/// <summary>
///  Every add-on found in the loaded assemblies.
/// </summary>
public class SyncAddOnCollection : BuilderCollectionBase<ISyncAddOn>
{
    public SyncAddOnCollection(Func<IEnumerable<ISyncAddOn>> items)
        : base(items)
    { }
}
