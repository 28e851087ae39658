/*
 * Supplies the sync layer with content-node details, reporting every content tree item as the
 * published tree. It builds a local item from the content service rather than from the generic
 * entity lookup in the base class. The local item carries one variant entry per installed
 * language, keyed by ISO code, with that culture's display name and whether it is published on the
 * node.
 */
using System.Globalization;

using Microsoft.Extensions.Logging;

using uSync.Core.Dependency;
using uSync.Core.Sync;

using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models.ContentEditing;
using Umbraco.Cms.Core.Mapping;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using static Umbraco.Cms.Core.Constants;

namespace uSync.Expansions.Core.ItemManagers.Managers;

[SyncItemManager("document", "content")]
public class SyncContentItemManager : SyncItemManagerEntityBase, ISyncItemManager
{
    public SyncContentItemManager(ServiceContext services, ILogger<SyncItemManagerEntityBase> logger)
        : base(services, logger)
    { }

    public override SyncTreeType GetTreeType(SyncTreeItem treeItem)
    {
        // Every tree item maps to the published tree; the argument is not inspected.
        return SyncTreeType.Published;
    }

    protected override SyncLocalItem? GetLocalEntity(int id)
    {
        var item = _services.ContentService.GetById(id);
        if (item == null) return null;

        // Children are counted with a separate query, so HasChildren is true only when at least
        // one child exists.
        var hasChildren = _services.ContentService.CountChildren(id) > 0;

        var variantList = _services.LocalizationService
            .GetAllLanguages()
            .Select(x => x.IsoCode);

        return new SyncLocalItem(item.Id)
        {
            Name = item.Name,
            Udi = item.GetUdi(),
            EntityType = EntityType,
            AllVariants = variantList.ToDictionary(k => k, v => new SyncVariantInfo()
            {
                Name = CultureInfo.GetCultureInfo(v).DisplayName,
                Published = item.PublishedCultures.Contains(v)
            }),
            HasChildren = hasChildren,
        };
    }

    public override SyncEntityInfo GetSyncInfo(string entityType) => new SyncEntityInfo
    {
        TreeAlias = "content",
        SectionAlias = "content",
    };
}
