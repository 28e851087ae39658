// Stand-in for the sync library's uSync.Core.Dependency namespace (not available here): dependency
// flags, the dependency model, the checker interfaces and the two checker base classes the add-on
// derives from, plus the collection that gathers every checker found in the loaded assemblies.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Cache;
using uSync.Core.Mapping;

namespace uSync.Core.Dependency;

/// <summary>
///  What to gather with an item. Each flag is its own bit; IncludeAnyChild and IncludeAll are
///  combinations.
/// </summary>
[Flags]
public enum DependencyFlags
{
    None = 0,
    IncludeChildren = 1 << 0,
    IncludeAncestors = 1 << 1,
    IncludeDependencies = 1 << 2,
    IncludeViews = 1 << 3,
    IncludeLinked = 1 << 4,
    IncludeConfig = 1 << 5,
    IncludeContent = 1 << 6,
    IncludeDescendants = 1 << 7,
    IncludeRoot = 1 << 8,
    IncludeChildDependencies = 1 << 9,
    Shallow = 1 << 10,
    IgnoreConfiguredContent = 1 << 11,
    SeperateAncestors = 1 << 12,
    Content = 1 << 13,

    IncludeAnyChild = IncludeChildren | IncludeDescendants,
    IncludeAll = IncludeChildren | IncludeAncestors | IncludeDependencies | IncludeViews
        | IncludeLinked | IncludeConfig | IncludeContent | IncludeChildDependencies,
}

/// <summary>
///  Import order bands for dependencies (lower first). Bands are 10 apart, so callers can use
///  band - 1 and band + 1.
/// </summary>
public static class DependencyOrders
{
    public const int DataTypes = 10;
    public const int Languages = 20;
    public const int DictionaryItems = 30;
    public const int Templates = 40;
    public const int ContentTypes = 50;
    public const int MediaTypes = 60;
    public const int MemberTypes = 70;
    public const int Macros = 80;
    public const int RelationTypes = 90;
    public const int Media = 200;
    public const int Content = 210;
    public const int Domain = 220;

    /// <summary>
    ///  Order band for a udi entity type; unknown types go last.
    /// </summary>
    public static int OrderFromEntityType(string entityType)
        => entityType switch
        {
            Constants.UdiEntityType.Language => Languages,
            Constants.UdiEntityType.DictionaryItem => DictionaryItems,
            Constants.UdiEntityType.DataType => DataTypes,
            Constants.UdiEntityType.Template => Templates,
            Constants.UdiEntityType.DocumentType => ContentTypes,
            Constants.UdiEntityType.MediaType => MediaTypes,
            Constants.UdiEntityType.MemberType => MemberTypes,
            Constants.UdiEntityType.Macro => Macros,
            Constants.UdiEntityType.RelationType => RelationTypes,
            Constants.UdiEntityType.Media => Media,
            Constants.UdiEntityType.Document => Content,
            Constants.UdiEntityType.DocumentBlueprint => Content,
            "domain" => Domain,
            _ => 1000,
        };
}

/// <summary>
///  One item that has to travel with an export. Plain settable properties, so it round-trips
///  through JSON.
/// </summary>
public class uSyncDependency
{
    public string Name { get; set; } = string.Empty;
    public Udi? Udi { get; set; }
    public DependencyFlags Flags { get; set; }
    public int Order { get; set; }
    public int Level { get; set; }

    /// <summary>
    ///  Raised by <see cref="FireUpdate"/> while dependencies are being worked out.
    /// </summary>
    public static event Action<string, int, int>? DependencyUpdate;

    /// <summary>
    ///  Progress report while checking dependencies.
    /// </summary>
    public static void FireUpdate(string message, int count = 0, int total = 0)
        => DependencyUpdate?.Invoke(message, count, total);
}

/// <summary>
///  Anything that can work out dependencies; the object type says which Umbraco objects it serves.
/// </summary>
public interface ISyncDependencyItem
{
    UmbracoObjectTypes ObjectType { get; }
}

public interface ISyncDependencyChecker<TObject> : ISyncDependencyItem
{
    IEnumerable<uSyncDependency> GetDependencies(TObject item, DependencyFlags flags);
}

public class SyncDependencyCollectionBuilder
    : LazyCollectionBuilderBase<SyncDependencyCollectionBuilder, SyncDependencyCollection, ISyncDependencyItem>
{
    protected override SyncDependencyCollectionBuilder This => this;
}

/// <summary>
///  Every dependency checker found in the loaded assemblies.
/// </summary>
public class SyncDependencyCollection : BuilderCollectionBase<ISyncDependencyItem>
{
    public SyncDependencyCollection(Func<IEnumerable<ISyncDependencyItem>> items)
        : base(items)
    { }
}

/// <summary>
///  Shared work for the content type family (document, media and member types).
/// </summary>
public abstract class ContentTypeBaseChecker<TObject>
    where TObject : IContentTypeComposition
{
    private readonly IEntityService _entityService;
    private readonly IDataTypeService _dataTypeService;
    private readonly ILocalizationService _localizationService;

    protected ContentTypeBaseChecker(IEntityService entityService, IDataTypeService dataTypeService, ILocalizationService localizationService)
    {
        _entityService = entityService;
        _dataTypeService = dataTypeService;
        _localizationService = localizationService;
    }

    public abstract UmbracoObjectTypes ObjectType { get; }

    /// <summary>
    ///  The data types used by the item's own properties (each once).
    /// </summary>
    protected IEnumerable<uSyncDependency> CalcDataTypeDependencies(TObject item)
    {
        var dependencies = new List<uSyncDependency>();
        foreach (var key in item.PropertyTypes.Select(x => x.DataTypeKey).Distinct())
        {
            var dataType = _dataTypeService.GetDataType(key);
            if (dataType is null) continue;

            dependencies.Add(new uSyncDependency
            {
                Name = dataType.Name ?? dataType.EditorAlias,
                Udi = dataType.GetUdi(),
                Order = DependencyOrders.DataTypes,
                Flags = DependencyFlags.None,
                Level = dataType.Level,
            });
        }
        return dependencies;
    }

    /// <summary>
    ///  The item's compositions (and parent), at the order given.
    /// </summary>
    protected IEnumerable<uSyncDependency> CalcCompositions(TObject item, int order)
        => item.ContentTypeComposition.Select(x => new uSyncDependency
        {
            Name = x.Name ?? x.Alias,
            Udi = Udi.Create(UdiEntityTypeHelper.FromUmbracoObjectType(ObjectType), x.Key),
            Order = order,
            Flags = DependencyFlags.None,
            Level = x.Level,
        }).ToList();

    /// <summary>
    ///  Children (or all descendants) of the item in the tree, only when a child flag is set.
    /// </summary>
    protected IEnumerable<uSyncDependency> CalcChildren(int id, DependencyFlags flags)
    {
        if (!flags.HasFlagAny(DependencyFlags.IncludeAnyChild)) return [];

        var entities = flags.HasFlag(DependencyFlags.IncludeDescendants)
            ? _entityService.GetDescendants(id, ObjectType)
            : _entityService.GetChildren(id, ObjectType);

        var entityType = UdiEntityTypeHelper.FromUmbracoObjectType(ObjectType);
        return entities.Select(x => new uSyncDependency
        {
            Name = x.Name ?? x.Key.ToString(),
            Udi = Udi.Create(entityType, x.Key),
            Order = DependencyOrders.OrderFromEntityType(entityType) + 1,
            Flags = flags,
            Level = x.Level,
        }).ToList();
    }
}

/// <summary>
///  Shared work for content and media checkers.
/// </summary>
public abstract class ContentBaseChecker
{
    private readonly IEntityService _entityService;
    private readonly UmbracoObjectTypes _typeObjectType;
    protected readonly SyncEntityCache entityCache;
    protected readonly Lazy<SyncValueMapperCollection> mappers;

    protected ContentBaseChecker(IEntityService entityService, UmbracoObjectTypes typeObjectType, SyncEntityCache entityCache, Lazy<SyncValueMapperCollection> mappers)
    {
        _entityService = entityService;
        _typeObjectType = typeObjectType;
        this.entityCache = entityCache;
        this.mappers = mappers;
    }

    public UmbracoObjectTypes ObjectType { get; protected set; } = UmbracoObjectTypes.Unknown;

    protected abstract IContentBase? GetItemById(int id);

    /// <summary>
    ///  The item's content type (document, media or member type), or null if it can't be found.
    /// </summary>
    protected uSyncDependency? CalcDocTypeDependency(IContentBase item)
    {
        var contentType = _entityService.Get(item.ContentType.Key, _typeObjectType);
        if (contentType is null) return null;

        return new uSyncDependency
        {
            Name = contentType.Name ?? item.ContentType.Alias,
            Udi = Udi.Create(UdiEntityTypeHelper.FromUmbracoObjectType(_typeObjectType), contentType.Key),
            Order = DependencyOrders.OrderFromEntityType(UdiEntityTypeHelper.FromUmbracoObjectType(_typeObjectType)),
            Flags = DependencyFlags.None,
            Level = contentType.Level,
        };
    }

    /// <summary>
    ///  The ancestors on the item's path (not the root, not the item itself).
    /// </summary>
    protected IEnumerable<uSyncDependency> GetParentDependencies(string path, int order, DependencyFlags flags)
    {
        var ids = path.ToDelimitedList().Select(x => int.TryParse(x, out var id) ? id : -1).Where(x => x != -1).ToList();
        if (ids.Count > 0) ids.RemoveAt(ids.Count - 1);

        var parentFlags = flags & ~DependencyFlags.IncludeAnyChild;
        var dependencies = new List<uSyncDependency>();
        foreach (var id in ids)
        {
            var item = GetItemById(id);
            if (item is null) continue;
            dependencies.Add(MakeDependency(item, order, parentFlags));
        }
        return dependencies;
    }

    /// <summary>
    ///  The item's children (or all descendants when IncludeDescendants is set).
    /// </summary>
    protected IEnumerable<uSyncDependency> GetChildDepencies(int id, int order, DependencyFlags flags)
    {
        var entities = flags.HasFlag(DependencyFlags.IncludeDescendants)
            ? _entityService.GetDescendants(id, ObjectType)
            : _entityService.GetChildren(id, ObjectType);

        var entityType = UdiEntityTypeHelper.FromUmbracoObjectType(ObjectType);
        return entities.Select(x => new uSyncDependency
        {
            Name = x.Name ?? x.Key.ToString(),
            Udi = Udi.Create(entityType, x.Key),
            Order = order,
            Flags = flags,
            Level = x.Level,
        }).ToList();
    }

    private uSyncDependency MakeDependency(IContentBase item, int order, DependencyFlags flags)
        => new()
        {
            Name = item.Name ?? item.Key.ToString(),
            Udi = Udi.Create(UdiEntityTypeHelper.FromUmbracoObjectType(ObjectType), item.Key),
            Order = order,
            Flags = flags,
            Level = item.Level,
        };
}
