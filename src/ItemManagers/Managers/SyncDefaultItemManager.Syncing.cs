/*
 * Answers tree-level questions for the default manager by matching against the treeMaps table,
 * giving a root node per tree alias and the section and tree info for an entity type.
 */
using System.Linq;

using Umbraco.Cms.Core;

using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

public partial class SyncDefaultItemManager
{
    /// <summary>
    ///  get the root item (id=-1)
    /// </summary>
    protected override SyncLocalItem? GetRootItem(SyncTreeItem treeItem)
    {
        // Example: the tree alias "dataTypes" maps to "data-type", giving a "-1" item named
        // "data-type" with the root Udi for that type.
        var entityType = treeMaps.FirstOrDefault(x => x.TreeAlias == treeItem.TreeAlias)?.EntityType;

        if (entityType is not null)
        {
            return new SyncLocalItem("-1")
            {
                Name = entityType,
                Udi = Udi.Create(entityType),
                EntityType = entityType
            };
        }

        return null;
    }

    /// <summary>
    ///  Get info so the UI can know how to list us etc.
    /// </summary>
    public override SyncEntityInfo? GetSyncInfo(string entityType)
    {
        var entityInfo = treeMaps.FirstOrDefault(x => x.EntityType == entityType);

        // Entity types with no map get no info, and neither do maps marked not exportable, such as
        // "document-blueprint".
        if (entityInfo is null || !entityInfo.CanExport)
            return null;

        return new SyncEntityInfo
        {
            SectionAlias = entityInfo.SectionAlias,
            TreeAlias = entityInfo.TreeAlias,
            DoNotPickContainers = entityInfo.DoNotPickContainers,
        };
    }
}
