/*
 * Registers a restore tree under the Settings section with TreeUse.None, so it is registered but
 * not shown as a tree. Its menu and node requests both throw NotSupportedException.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Trees;
using Umbraco.Cms.Web.BackOffice.Trees;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.Common.ModelBinders;

using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core.Restore;


/// <summary>
/// The tree alias and the plugin controller area both come from uSyncRestorePoints.TreeAlias, the
/// same alias the restore tree node reports.
/// </summary>
[Tree(
    Constants.Applications.Settings,
    uSyncRestorePoints.TreeAlias,
    TreeUse = TreeUse.None)]
[PluginController(uSyncRestorePoints.TreeAlias)]
public class uSyncRestoreTreeController : TreeController
{
    /// <summary>
    /// Only passes its services on to the base controller.
    /// </summary>
    public uSyncRestoreTreeController(ILocalizedTextService localizedTextService, UmbracoApiControllerTypeCollection umbracoApiControllerTypeCollection, IEventAggregator eventAggregator)
        : base(localizedTextService, umbracoApiControllerTypeCollection, eventAggregator)
    {
    }

    /// <inheritdoc/>
    protected override ActionResult<MenuItemCollection?>? GetMenuForNode(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormCollection queryStrings)
        => throw new NotSupportedException("The restore tree has no menu");

    /// <inheritdoc/>
    protected override ActionResult<TreeNodeCollection?>? GetTreeNodes(string id, [ModelBinder(typeof(HttpQueryStringModelBinder))] FormCollection queryStrings)
        => throw new NotSupportedException("The restore tree has no nodes");
}
