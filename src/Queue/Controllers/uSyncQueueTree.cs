using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Trees;
using Umbraco.Cms.Web.BackOffice.Trees;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.Common.ModelBinders;

using uSync.BackOffice.Expansions;
using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core.Queue.Controllers;

/// <summary>
/// Tree controller for the Queue menu item (implements newer dynamic tree)
/// </summary>
public class uSyncQueueTree : ISyncTreeNode
{
    private readonly LicenceManager _licenceManager;

    /// <summary>
    /// Create an instance of the Tree node
    /// </summary>
    public uSyncQueueTree(LicenceManager licenceManager)
    {
        _licenceManager = licenceManager;
    }

    /// <inheritdoc/>
    public bool Disabled
        => !_licenceManager.IsValidAsync("Queue", new Version(1, 0)).Result;

    /// <inheritdoc/>
    public int Weight => uSyncExpansions.SortOrder.Audit;

    /// <inheritdoc/>
    public string Id => "uSyncQueue";

    /// <inheritdoc/>
    public string TreeAlias => "uSyncQueue";

    /// <inheritdoc/>
    public string Alias => "dashboard";

    /// <inheritdoc/>
    public string Title => "uSync log";

    /// <inheritdoc/>
    public string Icon => "icon-file-cabinet";

    /// <inheritdoc/>
    public IEnumerable<uSyncTreeNode> GetChildNodes(string id, FormCollection queryStrings)
        => Enumerable.Empty<uSyncTreeNode>(); // so far we only have a single node. 

    /// <inheritdoc/>
    public ActionResult<MenuItemCollection>? GetMenuItems(string id, FormCollection queryStrings)
        => null;
}

/// <summary>
/// legacy tree controller for the Queue menuitem (as 13.2 and below have a tree 
/// element in the manifest)
/// </summary>
[Tree("settings", "uSyncQueue", TreeUse = TreeUse.None)]
[PluginController("uSyncQueue")]
public class uSyncQueueTreeController : TreeController
{

    /// <summary>
    /// Create a new instance of  the tree controller thing
    /// </summary>
    public uSyncQueueTreeController(
        ILocalizedTextService localizedTextService,
        UmbracoApiControllerTypeCollection umbracoApiControllerTypeCollection,
        IEventAggregator eventAggregator) : base(localizedTextService, umbracoApiControllerTypeCollection, eventAggregator) { }

    /// <inheritdoc/>
    protected override ActionResult<MenuItemCollection?>? GetMenuForNode(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormCollection queryStrings)
        => throw new NotSupportedException("The legacy queue tree has no menu");

    /// <inheritdoc/>
    protected override ActionResult<TreeNodeCollection?>? GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormCollection queryStrings)
        => throw new NotSupportedException("The legacy queue tree has no nodes");
}
