// Stand-in for the sync library's uSync.BackOffice.Expansions namespace (not available here): the
// extra tree nodes add-ons put under the sync tree, and the collection of those found in the
// loaded assemblies.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Trees;

namespace uSync.BackOffice.Expansions;

/// <summary>
///  A node an add-on shows in the sync tree.
/// </summary>
public interface ISyncTreeNode
{
    bool Disabled { get; }
    int Weight { get; }
    string Id { get; }
    string TreeAlias { get; }
    string Alias { get; }
    string Title { get; }
    string Icon { get; }

    IEnumerable<uSyncTreeNode> GetChildNodes(string id, FormCollection queryStrings);

    ActionResult<MenuItemCollection>? GetMenuItems(string id, FormCollection queryStrings);
}

/// <summary>
///  A child node below an add-on's tree node.
/// </summary>
public class uSyncTreeNode
{ }

public class SyncTreeNodeCollectionBuilder
    : LazyCollectionBuilderBase<SyncTreeNodeCollectionBuilder, SyncTreeNodeCollection, ISyncTreeNode>
{
    protected override SyncTreeNodeCollectionBuilder This => this;
}

/// <summary>
///  Every add-on tree node found in the loaded assemblies.
/// </summary>
public class SyncTreeNodeCollection : BuilderCollectionBase<ISyncTreeNode>
{
    public SyncTreeNodeCollection(Func<IEnumerable<ISyncTreeNode>> items)
        : base(items)
    { }
}
