/*
 * Exposes dictionary items to the sync tree. Local items are looked up by int id but addressed by
 * a Guid Udi built from their key. Expanding a Udi yields its descendant dictionary items for
 * packing. Every local item, including the root, lists one variant per installed language. All
 * reads go through the localization service supplied at construction.
 */
using System.Collections.Generic;
using System.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

[SyncItemManager("dictionary-item", "dictionary")]
public class SyncDictionaryItemManager : SyncItemManagerIndexBase<int>, ISyncItemManager
{
    private readonly ILocalizationService localizationService;

    public SyncDictionaryItemManager(ILocalizationService localizationService)
    {
        this.localizationService = localizationService;
    }

    /// <summary>
    ///  we expand because we need to give the root named node.
    /// </summary>
    public override SyncEntityInfo? GetSyncInfo(string entityType)
        => new SyncEntityInfo { SectionAlias = "translation", TreeAlias = "dictionary" };


    /// <summary>
    /// Each descendant becomes a SyncItem with the caller's flags. It is named by its dictionary
    /// key and given a Guid Udi under the parent's entity type.
    /// </summary>
    protected override IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags)
    {
        return GetDictionaryItems(item.Udi)
            .Select(x => new SyncItem(flags)
            {
                Name = x.ItemKey,
                Udi = Udi.Create(item.Udi.EntityType, x.Key),
            });
    }

    protected override SyncLocalItem? GetLocalEntity(int id)
    {
        var item = localizationService.GetDictionaryItemById(id);
        if (item is null) return null;

        // Every installed language becomes a published variant keyed by ISO code, for example
        // "en-US" mapped to its culture name.
        var languages = localizationService.GetAllLanguages();

        // work out if we have children
        var hasChildren = localizationService.GetDictionaryItemChildren(item.Key).Any();

        // The Udi is built from EntityType, while the reported entity type is the first entry of
        // EntityTypes.
        return new SyncLocalItem(item.Id)
        {
            Udi = Udi.Create(this.EntityType, item.Key),
            Name = item.ItemKey,
            EntityType = this.EntityTypes[0],
            AllVariants = languages.ToDictionary(k => k.IsoCode,
                v => new SyncVariantInfo
                {
                    Name = v.CultureName,
                    Published = true,
                }),
            HasChildren = hasChildren,
        };
    }

    protected override SyncLocalItem? GetRootItem(SyncTreeItem treeItem)
    {
        // The base root item gets the same per-language variant list as a single dictionary item.
        var root = base.GetRootItem(treeItem);
        var languages = localizationService.GetAllLanguages();

        root.AllVariants = languages.ToDictionary(k => k.IsoCode,
                v => new SyncVariantInfo
                {
                    Name = v.CultureName,
                    Published = true,
                });

        return root;
    }


    private IEnumerable<IDictionaryItem> GetDictionaryItems(Udi udi)
    {
        // Only a non-root Guid Udi narrows the lookup to that item's descendants; root or other
        // Udi kinds pass null instead.
        if (!udi.IsRoot && udi is GuidUdi guidUdi)
        {
            return localizationService.GetDictionaryItemDescendants(guidUdi.Guid);
        }

        // everything else everything.
        return localizationService.GetDictionaryItemDescendants(null);
    }
}
