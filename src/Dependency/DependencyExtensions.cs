/*
 * Extension methods that build a dependency record for each kind of Umbraco entity. Each one fills
 * in the name, UDI, tree level, the caller's flags and the sort order for that entity kind. The
 * content and media overloads, and the content, media and member type overloads, pass a fixed
 * order constant to a shared base-type overload.
 */
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;

using Umbraco.Extensions;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

/// <summary>
///  extension methods that take an entity and create the dependency, so we don't have to
///  re-write all the objects everytime. 
/// </summary>
public static class DependencyExtensions
{
    public static uSyncDependency CreateDependency(this IDataType item, DependencyFlags flags)
        => new uSyncDependency
        {
            Name = item.Name,
            Udi = item.GetUdi(),
            Order = DependencyOrders.DataTypes,
            Flags = flags,
            Level = item.Level
        };

    /// <summary>
    /// Dictionary items use their item key as the name and always sit at level 0, because they get
    /// no tree level here.
    /// </summary>
    public static uSyncDependency CreateDependency(this IDictionaryItem item, DependencyFlags flags)
        => new uSyncDependency
        {
            Name = item.ItemKey,
            Order = DependencyOrders.DictionaryItems,
            Flags = flags,
            Level = 0,
            Udi = item.GetUdi(),
        };

    /// <summary>
    /// Takes an explicit order so content and media can share one body. The UDI goes through
    /// GetContentUdi so that blueprints are told apart from documents.
    /// </summary>
    public static uSyncDependency CreateDependency(this IContentBase item, int order, DependencyFlags flags)
        => new uSyncDependency
        {
            Name = item.Name,
            Udi = GetContentUdi(item),
            Order = order,
            Flags = flags,
            Level = item.Level
        };

    public static uSyncDependency CreateDependency(this IContent item, DependencyFlags flags)
        => item.CreateDependency(DependencyOrders.Content, flags);

    public static uSyncDependency CreateDependency(this IMedia item, DependencyFlags flags)
        => item.CreateDependency(DependencyOrders.Media, flags);

    /// <summary>
    /// Shared body for content, media and member types; only the order differs between them.
    /// </summary>
    public static uSyncDependency CreateDependency(this IContentTypeBase item, int order, DependencyFlags flags)
        => new uSyncDependency
        {
            Name = item.Name,
            Udi = item.GetUdi(),
            Order = order,
            Flags = flags,
            Level = item.Level
        }
        ;

    public static uSyncDependency CreateDependency(this IContentType item, DependencyFlags flags)
        => CreateDependency(item, DependencyOrders.ContentTypes, flags);

    public static uSyncDependency CreateDependency(this IMediaType item, DependencyFlags flags)
        => CreateDependency(item, DependencyOrders.MediaTypes, flags);

    public static uSyncDependency CreateDependency(this IMemberType item, DependencyFlags flags)
        => CreateDependency(item, DependencyOrders.MemberTypes, flags);

    /// <summary>
    /// Templates take their level from the number of entries that ToDelimitedList returns for their
    /// path, so templates deeper in the master chain get a higher level.
    /// </summary>
    public static uSyncDependency CreateDependency(this ITemplate item, DependencyFlags flags)
        => new uSyncDependency
        {
            Name = item.Name,
            Udi = item.GetUdi(),
            Order = DependencyOrders.Templates,
            Flags = flags,
            Level = item.Path.ToDelimitedList().Count()
        };

    /// <summary>
    /// A blueprint gets a closed document-blueprint UDI built from its key. All other content and
    /// media use the UDI that GetUdi gives them.
    /// </summary>
    private static GuidUdi GetContentUdi(IContentBase item)
        => item is IContent content && content.Blueprint
            // blueprints fake a document udi to document-blueprint (most of the core uses this)
            // so we do the same..
            ? new GuidUdi("document-blueprint", item.Key).EnsureClosed()
            : item.GetUdi();
}
