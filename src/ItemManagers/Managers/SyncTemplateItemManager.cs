/*
 * Exposes templates as file-backed sync items. The tree type is always File, and every local item
 * is marked RequiresFiles. GetItems always adds IncludeViews to the requested item. When
 * IncludeChildren is set, it also appends related templates found through master-template links,
 * without recursing further.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Dependency;
using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

[SyncItemManager("template", "templates")]
public class SyncTemplateItemManager : SyncItemManagerIndexBase<int>, ISyncItemManager
{
    private readonly IFileService _fileService;

    public SyncTemplateItemManager(IFileService fileService)
    {
        _fileService = fileService;
    }

    public override IEnumerable<SyncItem> GetItems(SyncItem item)
    {
        // The requested item comes first and is changed in place, so the caller's SyncItem also
        // gains IncludeViews.
        List<SyncItem> items = [item];
        items[0].Flags |= DependencyFlags.IncludeViews;

        // Flags are read after IncludeViews is added, so related templates carry it but lose
        // IncludeChildren. Example: IncludeChildren alone on the item becomes IncludeChildren |
        // IncludeViews, and each related template gets IncludeViews alone.
        var decendantFlags = item.Flags & ~DependencyFlags.IncludeChildren;
        if (item.Flags.HasFlag(DependencyFlags.IncludeChildren))
            items.AddRange(GetDecendants(item, decendantFlags));

        return items;
    }

    protected override IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags)
    {
        return GetTemplates(item.Udi).Select(x => new SyncItem(flags)
        {
            Name = x.Name,
            Udi = Udi.Create(item.Udi.EntityType, x.Key)
        });
    }

    /// <summary>
    ///  get the content templates you need to export. 
    /// </summary>
    private IEnumerable<ITemplate> GetTemplates(Udi udi)
    {
        // For a Guid Udi, the result is the template itself followed by templates that name it as
        // master. An unknown key gives an empty list. Root or other Udis return every template.
        if (!udi.IsRoot && udi is GuidUdi guidUdi)
        {
            // get the template and the templates that use it as their master
            List<ITemplate> files = [];
            var template = _fileService.GetTemplate(guidUdi.Guid);
            if (template is not null)
            {
                files.Add(template);
                files.AddRange(_fileService.GetTemplates(template.Id));
            }
            return files;
        }
        return _fileService.GetTemplates();
    }

    public override SyncTreeType GetTreeType(SyncTreeItem treeItem)
        => SyncTreeType.File;

    protected override SyncLocalItem? GetLocalEntity(int id)
    {
        // The root has no backing template and is built directly; it reports no children.
        if (id == -1)
        {
            // root item.
            return new SyncLocalItem
            {
                EntityType = this.EntityType,
                Id = "-1",
                Name = "All Files",
                RequiresFiles = true,
                Udi = Udi.Create(this.EntityType),
                HasChildren = false
            };
        }

        var item = _fileService.GetTemplate(id);
        if (item is not null)
        {
            // HasChildren is true only for templates that serve as a master.
            return new SyncLocalItem
            {
                EntityType = this.EntityType,
                Id = item.Id.ToString(),
                Name = item.Name,
                RequiresFiles = true,
                Udi = Udi.Create(this.EntityType, item.Key),
                HasChildren = item.IsMasterTemplate,
            };
        }

        return null;
    }

    public override SyncEntityInfo? GetSyncInfo(string entityType)
        => new SyncEntityInfo { TreeAlias = "templates", SectionAlias = "settings" };
}
