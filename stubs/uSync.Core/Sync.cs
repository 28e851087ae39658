// Stand-in for the sync library's uSync.Core.Sync namespace (not available here): the item models
// the back office picks and sends, and the item managers (base classes, attribute, interface) that
// turn a picked tree item into local entities and a selection into items.
using Umbraco.Cms.Core;
using Umbraco.Extensions;

using uSync.Core.Dependency;

namespace uSync.Core.Sync;

/// <summary>
///  An item picked for syncing.
/// </summary>
public class SyncItem
{
    public SyncItem() { }

    public SyncItem(DependencyFlags flags)
    {
        Flags = flags;
    }

    public string Name { get; set; } = string.Empty;
    public Udi? Udi { get; set; }
    public DependencyFlags Flags { get; set; }
}

/// <summary>
///  The local view of an item, as shown by the back office.
/// </summary>
public class SyncLocalItem
{
    public SyncLocalItem() { }

    public SyncLocalItem(int id)
        : this(id.ToString())
    { }

    public SyncLocalItem(string id)
    {
        Id = id;
    }

    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Udi? Udi { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public bool HasChildren { get; set; }
    public bool RequiresFiles { get; set; }
    public Dictionary<string, SyncVariantInfo>? AllVariants { get; set; }
}

public class SyncVariantInfo
{
    public string Name { get; set; } = string.Empty;
    public bool Published { get; set; }
}

/// <summary>
///  A node of a back-office tree (alias and id as the tree gives them; "-1" is the root).
/// </summary>
public class SyncTreeItem
{
    public string TreeAlias { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;

    public bool IsRoot() => Id == Constants.System.RootString;
}

/// <summary>
///  Where an entity type lives in the back office.
/// </summary>
public class SyncEntityInfo
{
    public string SectionAlias { get; set; } = string.Empty;
    public string TreeAlias { get; set; } = string.Empty;
    public bool DoNotPickContainers { get; set; }
}

public enum SyncTreeType
{
    Published,
    File,
    Media,
    XmlPackage,
}

public interface ISyncItemManager
{
    string[] EntityTypes { get; }
    string[] Trees { get; }

    SyncLocalItem? GetEntity(SyncTreeItem treeItem);
    IEnumerable<SyncItem> GetItems(SyncItem item);
    SyncTreeType GetTreeType(SyncTreeItem treeItem);
    SyncEntityInfo? GetSyncInfo(string entityType);
}

/// <summary>
///  Names the entity type and tree a manager serves.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class SyncItemManagerAttribute : Attribute
{
    public SyncItemManagerAttribute(string entityType, string treeAlias)
    {
        EntityType = entityType;
        TreeAlias = treeAlias;
    }

    public string EntityType { get; }
    public string TreeAlias { get; }
}

public abstract class SyncItemManagerBase : ISyncItemManager
{
    private readonly SyncItemManagerAttribute? _attribute;

    protected SyncItemManagerBase()
    {
        _attribute = GetType().GetCustomAttributes(typeof(SyncItemManagerAttribute), false)
            .OfType<SyncItemManagerAttribute>().FirstOrDefault();
    }

    /// <summary>
    ///  The entity type from the attribute (empty when the manager has none).
    /// </summary>
    public string EntityType => _attribute?.EntityType ?? string.Empty;

    public virtual string[] EntityTypes => _attribute is null ? [] : [_attribute.EntityType];

    public virtual string[] Trees => _attribute is null ? [] : [_attribute.TreeAlias];

    public virtual SyncTreeType GetTreeType(SyncTreeItem treeItem) => SyncTreeType.XmlPackage;

    /// <summary>
    ///  Default: the attribute's tree in the settings section.
    /// </summary>
    public virtual SyncEntityInfo? GetSyncInfo(string entityType)
        => _attribute is null ? null : new SyncEntityInfo { SectionAlias = "settings", TreeAlias = _attribute.TreeAlias };

    public virtual SyncLocalItem? GetEntity(SyncTreeItem treeItem)
        => treeItem.IsRoot() ? GetRootItem(treeItem) : null;

    /// <summary>
    ///  The item itself, plus its descendants when it is a root or its flags ask for children.
    /// </summary>
    public virtual IEnumerable<SyncItem> GetItems(SyncItem item)
    {
        var items = new List<SyncItem> { item };
        if (item.Udi?.IsRoot == true || item.Flags.HasFlagAny(DependencyFlags.IncludeAnyChild))
            items.AddRange(GetDecendants(item, item.Flags));
        return items;
    }

    /// <summary>
    ///  The root node (id -1) of the manager's entity type.
    /// </summary>
    protected virtual SyncLocalItem? GetRootItem(SyncTreeItem treeItem)
        => new SyncLocalItem(Constants.System.RootString)
        {
            Name = EntityType,
            Udi = Udi.Create(EntityType),
            EntityType = EntityType,
        };

    protected abstract IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags);
}

/// <summary>
///  A manager whose tree ids convert to <typeparamref name="TIndex"/>.
/// </summary>
public abstract class SyncItemManagerIndexBase<TIndex> : SyncItemManagerBase
{
    public override SyncLocalItem? GetEntity(SyncTreeItem treeItem)
    {
        if (treeItem.IsRoot()) return GetRootItem(treeItem);

        var id = treeItem.Id.TryConvertTo<TIndex>();
        return id.Success && id.Result is not null ? GetLocalEntity(id.Result) : null;
    }

    protected abstract SyncLocalItem? GetLocalEntity(TIndex id);
}
