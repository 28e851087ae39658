/*
 * Resolves a tree node to a local item. Root nodes go to the tree-map root item. Other nodes must
 * carry an integer id. EntityService reports the object type for that id, and the matching typed
 * service loads the entity. ToModel then converts the result to a SyncLocalItem, or passes null on
 * when nothing is found.
 */
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

public partial class SyncDefaultItemManager : SyncItemManagerBase
{
    /// <summary>
    ///  Get a local entity via the api
    /// </summary>
    public SyncLocalItem? GetEntity(SyncTreeItem treeItem)
    {
        // Root nodes are built from the tree map and are not looked up as entities.
        if (treeItem.IsRoot())
            return GetRootItem(treeItem);

        // get the id - as int to go lookup the thing.
        var intResult = treeItem.Id.TryConvertTo<int>();

        // Example: an id of "1050" converts to 1050 and continues, while a Guid string fails
        // conversion and returns null.
        if (!intResult.Success)
            return null;

        var id = intResult.Result;

        // need to get the entity type and then work out what it is 
        var deduceObjectType = _services.EntityService.GetObjectType(id);

        // Each case asks the typed service for its object type. Containers always report children;
        // media types, member types, data types, blueprints and members always report none.
        switch (deduceObjectType)
        {
            case UmbracoObjectTypes.Media:
                return ToModel(_services.MediaService.GetById(id), deduceObjectType, _services.MediaService.HasChildren(id));

            case UmbracoObjectTypes.MediaType:
                return ToModel(_services.MediaTypeService.Get(id), deduceObjectType, false);

            case UmbracoObjectTypes.MediaTypeContainer:
                return ToModel(_services.MediaTypeService.GetContainer(id), deduceObjectType, true);

            case UmbracoObjectTypes.MemberType:
                return ToModel(_services.MemberTypeService.Get(id), deduceObjectType, false);

            case UmbracoObjectTypes.DocumentType:
                return ToModel(_services.ContentTypeService.Get(id), deduceObjectType, _services.ContentTypeService.HasChildren(id));

            case UmbracoObjectTypes.DocumentTypeContainer:
                return ToModel(_services.ContentTypeService.GetContainer(id), deduceObjectType, true);

            case UmbracoObjectTypes.DataType:
                return ToModel(_services.DataTypeService.GetDataType(id), deduceObjectType, false);

            case UmbracoObjectTypes.DataTypeContainer:
                return ToModel(_services.DataTypeService.GetContainer(id), deduceObjectType, true);

            case UmbracoObjectTypes.DocumentBlueprint:
                return ToModel(_services.ContentService.GetBlueprintById(id), deduceObjectType, false);

            case UmbracoObjectTypes.Member:
                return ToModel(_services.MemberService.GetById(id), deduceObjectType, false);

            // Other object types fall back to the slim entity from EntityService and use its own
            // HasChildren. A missing entity gives false here and then null from ToModel.
            default:
                // deduce a simple entity type
                var entity = _services.EntityService.Get(id, deduceObjectType);
                return ToModel(entity, deduceObjectType, entity?.HasChildren ?? false);

        }
    }

    /// <summary>
    /// Null in gives null out, so every case above can pass a lookup result straight through.
    /// </summary>
    private static SyncLocalItem? ToModel(IUmbracoEntity? entity, UmbracoObjectTypes objectType, bool hasChildren)
        => entity is null ? null : new SyncLocalItem(entity.Id)
        {
            Name = entity.Name!,
            Udi = entity.GetUdi(),
            EntityType = UdiEntityTypeHelper.FromUmbracoObjectType(objectType),
            HasChildren = hasChildren
        };
}
