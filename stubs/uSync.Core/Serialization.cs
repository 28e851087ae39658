// Stand-in for the sync library's uSync.Core.Serialization namespace (not available here): the
// serializer interface, attribute, options, base class and the collection of serializers found in
// the loaded assemblies. The base turns an item into its XML node and back, finds the item a node
// stands for, and tells whether a node differs from the item on this site.
using System.Reflection;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Models;

namespace uSync.Core.Serialization;

/// <summary>
///  Names a serializer: its id, its name and the item type (the XML element name) it writes.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class SyncSerializerAttribute : Attribute
{
    public SyncSerializerAttribute(string id, string name, string itemType)
    {
        Id = Guid.Parse(id);
        Name = name;
        ItemType = itemType;
    }

    public Guid Id { get; }
    public string Name { get; }
    public string ItemType { get; }
}

/// <summary>
///  Any serializer, whatever it serializes.
/// </summary>
public interface ISyncSerializerBase
{
    string Name { get; }
    string ItemType { get; }
}

public interface ISyncSerializer<TObject> : ISyncSerializerBase
{
    SyncAttempt<XElement> Serialize(TObject item, SyncSerializerOptions options);

    /// <summary>
    ///  Creates or updates the item from the node and saves it.
    /// </summary>
    SyncAttempt<TObject> Deserialize(XElement node, SyncSerializerOptions options);

    /// <summary>
    ///  NoChange when the item on this site serializes to the same node, Import when it is not
    ///  here, Update otherwise.
    /// </summary>
    ChangeType IsCurrent(XElement node, SyncSerializerOptions options);

    /// <summary>
    ///  The item the node stands for: by key, else by alias.
    /// </summary>
    TObject? FindItem(XElement node);

    TObject? FindItem(Guid key);

    TObject? FindItem(string alias);

    TObject? FindItem(int id);

    string ItemAlias(TObject item);

    void SaveItem(TObject item);

    void DeleteItem(TObject item);
}

/// <summary>
///  Settings handed to a serializer (a copy of the handler's settings).
/// </summary>
public class SyncSerializerOptions
{
    public SyncSerializerOptions() { }

    public SyncSerializerOptions(Dictionary<string, string>? settings)
    {
        Settings = settings is null
            ? new(StringComparer.OrdinalIgnoreCase)
            : new(settings, StringComparer.OrdinalIgnoreCase);
    }

    public Dictionary<string, string> Settings { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    ///  The setting converted to T, or the default when missing or not convertible.
    /// </summary>
    public TResult GetSetting<TResult>(string key, TResult defaultValue)
    {
        if (Settings.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
        {
            var attempt = value.TryConvertTo<TResult>();
            if (attempt.Success && attempt.Result is not null) return attempt.Result;
        }
        return defaultValue;
    }

    /// <summary>
    ///  The cultures named in the "Cultures" setting (comma separated); none named means all.
    /// </summary>
    public SyncCultures GetCultures()
        => new(GetSetting("Cultures", string.Empty));
}

/// <summary>
///  A list of cultures to work on; an empty list allows every culture.
/// </summary>
public class SyncCultures
{
    private readonly string[] _cultures;

    public SyncCultures(string cultures)
    {
        _cultures = (cultures ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public bool IsValid(string culture)
        => _cultures.Length == 0 || _cultures.InvariantContains(culture);
}

/// <summary>
///  Base for serializers: name and item type come from <see cref="SyncSerializerAttribute"/>.
/// </summary>
public abstract class SyncSerializerBase<TObject> : ISyncSerializer<TObject>
    where TObject : IEntity
{
    protected readonly IEntityService entityService;
    protected readonly ILogger<SyncSerializerBase<TObject>> logger;

    protected SyncSerializerBase(IEntityService entityService, ILogger<SyncSerializerBase<TObject>> logger)
    {
        this.entityService = entityService;
        this.logger = logger;

        var attribute = GetType().GetCustomAttribute<SyncSerializerAttribute>(false);
        Name = attribute?.Name ?? GetType().Name;
        ItemType = attribute?.ItemType ?? typeof(TObject).Name;
    }

    public string Name { get; }

    /// <summary>
    ///  The XML element name of a serialized item.
    /// </summary>
    public string ItemType { get; }

    public SyncAttempt<XElement> Serialize(TObject item, SyncSerializerOptions options)
        => SerializeCore(item, options);

    public SyncAttempt<TObject> Deserialize(XElement node, SyncSerializerOptions options)
    {
        var attempt = DeserializeCore(node, options);
        if (attempt.Success && attempt.Item is not null) SaveItem(attempt.Item);
        return attempt;
    }

    public ChangeType IsCurrent(XElement node, SyncSerializerOptions options)
    {
        var item = FindItem(node);
        if (item is null) return ChangeType.Import;

        var current = SerializeCore(item, options);
        return current.Success && current.Item is not null
            && current.Item.ToString(SaveOptions.DisableFormatting) == node.ToString(SaveOptions.DisableFormatting)
            ? ChangeType.NoChange
            : ChangeType.Update;
    }

    public virtual TObject? FindItem(XElement node)
    {
        var alias = node.GetAlias();
        return FindItem(node.GetKey()) ?? (string.IsNullOrEmpty(alias) ? default : FindItem(alias));
    }

    /// <summary>
    ///  The item's root node: &lt;ItemType Key Alias Level&gt;.
    /// </summary>
    protected XElement InitializeNode(TObject item, string alias, int level)
        => new(ItemType,
            new XAttribute("Key", item.Key),
            new XAttribute("Alias", alias ?? string.Empty),
            new XAttribute("Level", level));

    protected abstract SyncAttempt<XElement> SerializeCore(TObject item, SyncSerializerOptions options);

    protected abstract SyncAttempt<TObject> DeserializeCore(XElement node, SyncSerializerOptions options);

    public abstract TObject? FindItem(Guid key);

    public abstract TObject? FindItem(string alias);

    public abstract TObject? FindItem(int id);

    public abstract string ItemAlias(TObject item);

    public abstract void SaveItem(TObject item);

    public abstract void DeleteItem(TObject item);
}

public class SyncSerializerCollectionBuilder
    : LazyCollectionBuilderBase<SyncSerializerCollectionBuilder, SyncSerializerCollection, ISyncSerializerBase>
{
    protected override SyncSerializerCollectionBuilder This => this;
}

/// <summary>
///  Every serializer found in the loaded assemblies.
/// </summary>
public class SyncSerializerCollection : BuilderCollectionBase<ISyncSerializerBase>
{
    public SyncSerializerCollection(Func<IEnumerable<ISyncSerializerBase>> items)
        : base(items)
    { }

    public IEnumerable<ISyncSerializer<TObject>> GetSerializers<TObject>()
        => this.OfType<ISyncSerializer<TObject>>();
}

/// <summary>
///  The item factory handlers use to find their serializers.
/// </summary>
public class SyncItemFactory : ISyncItemFactory
{
    private readonly SyncSerializerCollection _serializers;

    public SyncItemFactory(SyncSerializerCollection serializers)
    {
        _serializers = serializers;
    }

    public IEnumerable<ISyncSerializer<TObject>> GetSerializers<TObject>()
        => _serializers.GetSerializers<TObject>();
}
