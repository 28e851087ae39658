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

public partial class SyncDefaultItemManager : SyncItemManagerBase, ISyncItemManager
{
    private readonly ServiceContext _services;

    // define a list of known content for this handler
    // this ensures the ToolMenus and the Services that expect 
    // expected things to be in an XML package are happy.
    public override string[] Trees => treeMaps.Select(x => x.TreeAlias).ToArray();
    /// <summary>
    /// Trees and EntityTypes both follow treeMaps order, so index i in one matches index i in the
    /// other.
    /// </summary>
    public override string[] EntityTypes => treeMaps.Select(x => x.EntityType).ToArray();

    /// <summary>
    ///  these tree maps are unusual in that they define trees 
    ///  that there isn't a manager for. 
    /// </summary>
    private readonly TreeMap[] treeMaps =
        [
            new TreeMap("media", "media", "media"),
            new TreeMap("data-type", "settings", "dataTypes"),
            new TreeMap("document-type", "settings", "documentTypes"),
            new TreeMap("member-type", "settings", "memberTypes"),
            new TreeMap("document-blueprint", "settings", "contentBlueprints") { CanExport = false},
            new TreeMap("media-type", "settings", "mediaTypes"),
            new TreeMap("member", "member", "member") { DoNotPickContainers = true},
            // always last.
            new TreeMap("_default_")
        ];

    public SyncDefaultItemManager(ServiceContext services)
    {
        _services = services;
    }

    /// <summary>
    /// One row of the lookup between a back-office tree and the entity type it holds. The
    /// one-argument constructor uses the same name for all three aliases.
    /// </summary>
    private class TreeMap
    {
        public bool CanExport { get; set; } = true;

        public TreeMap(string name)
        {
            EntityType = name;
            TreeAlias = name;
            SectionAlias = name;
        }

        public TreeMap(string entityType, string sectionAlias, string treeAlias)
        {
            EntityType = entityType;
            TreeAlias = treeAlias;
            SectionAlias = sectionAlias;
        }

        public string EntityType { get; set; }
        public string TreeAlias { get; set; }
        public string SectionAlias { get; set; }
        public bool DoNotPickContainers { get; set; }
    }


    /// <summary>
    ///  i don't _really_ know how we should handle the different trees 
    ///   - i think this is closer to what did happen, but... weird.
    /// </summary>
    public override SyncTreeType GetTreeType(SyncTreeItem treeItem)
        => treeItem.TreeAlias switch
        {
            "media" => SyncTreeType.Media,
            _ => SyncTreeType.XmlPackage
        };

    protected override IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags)
    {
        // Every descendant is built with the same flags. The item passed in is left out, because
        // the caller adds it.
        return GetEntities(item.Udi)
            .Select(x => new SyncItem(flags)
            {
                Name = GetEntityName(x),
                Udi = MakeUdi(item.Udi.EntityType, x),
            });
    }

    /// <summary>
    ///  get the entities that would be feeded to the package
    ///  for things like member and media this can grab all the 
    ///  items. 
    /// </summary>
    /// <remarks>
    ///  we don't include the item requested by udi 
    ///  as that is done else where.
    /// </remarks>
    private IEnumerable<IEntity> GetEntities(Udi udi)
    {
        // Entity types with no Umbraco object type get no descendants.
        var objectType = uSyncObjectType.ToUmbracoObjectType(udi.EntityType);

        if (objectType == UmbracoObjectTypes.Unknown)
            return [];

        // A root udi means every entity of that object type, not one subtree.
        if (udi.IsRoot)
        {
            return _services.EntityService.GetAll(objectType);
        }

        var id = _services.EntityService.GetId(udi);

        if (id.Success)
        {
            return _services.EntityService.GetDescendants(id.Result, objectType);
        }

        return [];
    }

    private static string GetEntityName(IEntity entity)
    {
        // Only slim entities carry a name, so other entities fall back to their int id as the
        // display name.
        if (entity is not IEntitySlim entitySlim)
            return entity.Id.ToString();

        return entitySlim.Name;
    }

    private static Udi MakeUdi(string parentType, IEntity entity)
    {
        // GetUdi throws for entity types it cannot map. The fallback builds the udi from the
        // parent's entity type and the entity key.
        try
        {
            return entity.GetUdi();
        }
        catch
        {
            return Udi.Create(parentType, entity.Key);
        }
    }
}
