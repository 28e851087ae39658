/*
 * Describes the Restore points entry in the uSync tree: a dashboard node with no children and no
 * menu, which is disabled when the licence check fails.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Core.Trees;

using uSync.BackOffice;
using uSync.BackOffice.Configuration;
using uSync.BackOffice.Expansions;
using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core.Restore;

internal class uSyncRestoreTreeNode : ISyncTreeNode
{
    private readonly LicenceManager _licenceManager;

    public uSyncRestoreTreeNode(LicenceManager licenceManager)
    {
        _licenceManager = licenceManager;
    }

    /// <summary>
    /// Blocks on the async licence check through Result, and runs the check again on every read of
    /// Disabled.
    /// </summary>
    public bool Disabled => !_licenceManager.IsValidAsync(uSyncRestorePoints.AppName,uSyncRestorePoints.VersionValue).Result;

    public int Weight => 15;

    public string Id => uSyncRestorePoints.AppName;

    public string TreeAlias => uSyncRestorePoints.TreeAlias;       // duplicated so it doesn't get in the way of setting config.

    public string Alias => "dashboard";

    public string Title => "Restore points";

    public string Icon => "icon-paper-plane";

    public IEnumerable<uSyncTreeNode> GetChildNodes(string id, FormCollection queryStrings)
    {
        // Returning an empty sequence keeps the node a leaf.
        return Enumerable.Empty<uSyncTreeNode>();
    }

    public ActionResult<MenuItemCollection>? GetMenuItems(string id, FormCollection queryStrings)
    {
        return null;
    }
}
