using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.Composing;
using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers;

/// <summary>
/// Lazy builder, so managers are created when the collection is first used rather than at
/// registration.
/// </summary>
public class SyncItemManagerCollectionBuilder : LazyCollectionBuilderBase<SyncItemManagerCollectionBuilder, SyncItemManagerCollection, ISyncItemManager>
{
    protected override SyncItemManagerCollectionBuilder This => this;
}

public class SyncItemManagerCollection : BuilderCollectionBase<ISyncItemManager>
{
    public SyncItemManagerCollection(Func<IEnumerable<ISyncItemManager>> items) : base(items)
    { }

    public ISyncItemManager? GetByEntityType(string entityType)
    {
        // looks for:
        // - A manager (SyncItemManager attribute) that has a entity type thats in there list.
        // - If not found, look for a _default_ manager.

        var manager = this.FirstOrDefault(x => x.EntityTypes.Contains(entityType));
        // The first match wins, so registration order decides between managers that share a type.
        // Falls back to a "_default_" manager, and returns null if there is none.
        return manager ?? this.FirstOrDefault(x => x.EntityTypes.Contains("_default_"));
    }

    // get a item based on a tree alias.
    public ISyncItemManager? GetByTreeAlias(string treeAlias)
        => this.FirstOrDefault(x => x.Trees != null && x.Trees.Contains(treeAlias));

    // get the Local item, from a tree item. 
    public SyncLocalItem? GetEntity(SyncTreeItem treeItem)
        => GetByTreeAlias(treeItem.TreeAlias)?.GetEntity(treeItem);
}
