/*
 * Collects the dependencies of a media item for export. The media item itself always comes first.
 * Its media type, its ancestors and its children follow, each only when the matching flag is set.
 * Type lookups, parent walks and child walks come from the ContentBaseChecker base, which this
 * class sets up with the media-type object type and a by-id lookup through the media service.
 */
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;

using uSync.Core.Cache;
using uSync.Core.Dependency;
using uSync.Core.Mapping;

namespace uSync.Expansions.Core.Dependency;

/// <summary>
///  export the dependencies for content when exporting a single item
/// </summary>
public class MediaChecker : ContentBaseChecker, ISyncDependencyChecker<IMedia>
{
    private readonly IMediaService _mediaService;

    /// <summary>
    /// The base receives the media-type object type for its type lookups, while this checker itself
    /// reports the media object type.
    /// </summary>
    public MediaChecker(IEntityService entityService, IMediaService mediaService, SyncEntityCache entityIdCache, Lazy<SyncValueMapperCollection> mappers)
        : base(entityService, Umbraco.Cms.Core.Models.UmbracoObjectTypes.MediaType, entityIdCache, mappers)
    {
        _mediaService = mediaService;
        ObjectType = UmbracoObjectTypes.Media;
    }

    public IEnumerable<uSyncDependency> GetDependencies(IMedia item, DependencyFlags flags)
    {
        if (item is null)
            return Enumerable.Empty<uSyncDependency>();

        uSyncDependency.FireUpdate(item.Name);

        var dependencies = new List<uSyncDependency>();
        // The item is always added with None, whatever the caller's flags.
        dependencies.Add(item.CreateDependency(DependencyFlags.None));

        if (flags.HasFlag(DependencyFlags.IncludeDependencies))
        {            
            // if the documents document type is dependant.
            var docType = CalcDocTypeDependency(item);
            if (docType is not null)
                dependencies.Add(docType);
        }

        if (flags.HasFlag(DependencyFlags.IncludeAncestors))
        {
            // media depencencies
            dependencies.AddRange(GetParentDependencies(item.Path, DependencyOrders.Media - 1, flags));
        }

        if (flags.HasFlag(DependencyFlags.IncludeChildren))
        {
            dependencies.AddRange(GetChildDepencies(item.Id, DependencyOrders.Media + 1, flags));
        }

        return dependencies;
    }

    /// <summary>
    /// The base class's lookup by id, answered here from the media service.
    /// </summary>
    protected override Umbraco.Cms.Core.Models.IContentBase? GetItemById(int id)
        => _mediaService.GetById(id);
}
