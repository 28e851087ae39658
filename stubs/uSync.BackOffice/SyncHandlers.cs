// Stand-in for the sync library's uSync.BackOffice.SyncHandlers namespace (not available here): the
// handler interface, attribute and base class, the handler options and the factory that picks the
// handlers of a set by group, action and settings. The base writes each item to one XML file,
// lists a folder's files in import order, reports and imports them back through the serializer,
// runs the second pass and removes the children a clean marker leaves out.
using System.Reflection;

using System.Xml.Linq;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.BackOffice.Syncronization;
using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Serialization;

namespace uSync.BackOffice.SyncHandlers;

public enum HandlerActions
{
    All = 0,
    Import,
    Export,
    Report,
}

/// <summary>
///  Which handlers to use: the set, the action, the groups (comma list; empty or "all" for every
///  group) and whether disabled handlers count.
/// </summary>
public class SyncHandlerOptions
{
    public SyncHandlerOptions() { }

    public SyncHandlerOptions(string set)
    {
        Set = set;
    }

    public SyncHandlerOptions(string set, HandlerActions action)
        : this(set)
    {
        Action = action;
    }

    public string Set { get; set; } = string.Empty;
    public HandlerActions Action { get; set; } = HandlerActions.All;
    public string Group { get; set; } = string.Empty;
    public bool IncludeDisabled { get; set; }
}

/// <summary>
///  A handler with the settings it has in a set.
/// </summary>
public class HandlerConfigPair
{
    public HandlerConfigPair(ISyncHandler handler, HandlerSettings settings)
    {
        Handler = handler;
        Settings = settings;
    }

    public ISyncHandler Handler { get; set; }
    public HandlerSettings Settings { get; set; }
}

/// <summary>
///  Names a handler: alias, display name, the folder its files go in and its priority (lower
///  runs first).
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class SyncHandlerAttribute : Attribute
{
    public SyncHandlerAttribute(string alias, string name, string folder, int priority)
    {
        Alias = alias;
        Name = name;
        Folder = folder;
        Priority = priority;
    }

    public string Alias { get; }
    public string Name { get; }
    public string Folder { get; }
    public int Priority { get; }

    public string Icon { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public bool IsTwoPass { get; set; }
}

public interface ISyncHandler
{
    string Alias { get; }
    string DefaultFolder { get; }
    int Priority { get; }
    string Group { get; }
    string EntityType { get; }

    /// <summary>
    ///  Writes the item into <paramref name="folder"/>.
    /// </summary>
    IEnumerable<uSyncAction> Export(Udi udi, string folder, HandlerSettings settings);

    IEnumerable<uSyncDependency> GetDependencies(Guid key, DependencyFlags flags);

    /// <summary>
    ///  The XML element name of the handler's items (its serializer's item type).
    /// </summary>
    string ItemType { get; }

    /// <summary>
    ///  Writes every item the handler covers into <paramref name="folder"/>.
    /// </summary>
    IEnumerable<uSyncAction> ExportAll(string folder, HandlerSettings settings, SyncUpdateCallback? callback);

    /// <summary>
    ///  The sync files below the folder (clean markers included), parents before children.
    /// </summary>
    IList<OrderedNodeInfo> LoadOrderedNodes(string folder);

    /// <summary>
    ///  What importing the file would do; a clean marker also reports the items it would delete.
    /// </summary>
    IEnumerable<uSyncAction> ReportFile(string file, HandlerSettings settings);

    IEnumerable<uSyncAction> ImportFile(string file, HandlerSettings settings);

    /// <summary>
    ///  Imports the action's file again, now that the items it points at are there.
    /// </summary>
    uSyncAction ImportSecondPass(uSyncAction action, HandlerSettings settings);

    IEnumerable<uSyncAction> ProcessPostImport(IEnumerable<uSyncAction> actions, HandlerSettings settings);

    /// <summary>
    ///  Deletes the children of the marker's item that are not among the files beside the marker.
    /// </summary>
    IEnumerable<uSyncAction> ProcessClean(uSyncAction action, HandlerSettings settings);

    /// <summary>
    ///  Dependencies of an item by id (-1 is the whole tree).
    /// </summary>
    IEnumerable<uSyncDependency> GetDependencies(int id, DependencyFlags flags);
}

/// <summary>
///  Base for handlers of <typeparamref name="TObject"/> items; alias, name, folder, priority and
///  entity type come from <see cref="SyncHandlerAttribute"/>.
/// </summary>
public abstract partial class SyncHandlerBase<TObject, TService> : ISyncHandler
    where TObject : IEntity
{
    protected readonly ILogger<SyncHandlerBase<TObject, TService>> logger;
    protected readonly IEntityService entityService;
    protected readonly AppCaches appCaches;
    protected readonly IShortStringHelper shortStringHelper;
    protected readonly SyncFileService syncFileService;
    protected readonly uSyncEventService eventService;
    protected readonly uSyncConfigService uSyncConfig;
    protected readonly ISyncItemFactory itemFactory;

    /// <summary>
    ///  The serializer the handler uses (the first one for the item type).
    /// </summary>
    protected ISyncSerializer<TObject>? serializer;

    protected SyncHandlerBase(
        ILogger<SyncHandlerBase<TObject, TService>> logger,
        IEntityService entityService,
        AppCaches appCaches,
        IShortStringHelper shortStringHelper,
        SyncFileService syncFileService,
        uSyncEventService eventService,
        uSyncConfigService uSyncConfig,
        ISyncItemFactory itemFactory)
    {
        this.logger = logger;
        this.entityService = entityService;
        this.appCaches = appCaches;
        this.shortStringHelper = shortStringHelper;
        this.syncFileService = syncFileService;
        this.eventService = eventService;
        this.uSyncConfig = uSyncConfig;
        this.itemFactory = itemFactory;

        var attribute = GetType().GetCustomAttribute<SyncHandlerAttribute>(false)
            ?? throw new InvalidOperationException($"{GetType().Name} has no SyncHandler attribute");

        Alias = attribute.Alias;
        DefaultFolder = attribute.Folder;
        Priority = attribute.Priority;
        EntityType = attribute.EntityType;

        serializer = itemFactory.GetSerializers<TObject>().FirstOrDefault();
    }

    public string Alias { get; }
    public string DefaultFolder { get; }
    public int Priority { get; }
    public string EntityType { get; }

    public virtual string Group => uSyncBackOfficeConstants.Groups.Settings;

    public string ItemType => serializer?.ItemType ?? typeof(TObject).Name;

    /// <summary>
    ///  Writes the item the udi names (found by key, or by alias for a string udi) into
    ///  <paramref name="folder"/>.
    /// </summary>
    public IEnumerable<uSyncAction> Export(Udi udi, string folder, HandlerSettings settings)
    {
        var item = serializer is null ? default : udi switch
        {
            GuidUdi guidUdi => serializer.FindItem(guidUdi.Guid),
            StringUdi stringUdi => serializer.FindItem(stringUdi.Id),
            _ => default,
        };
        return item is not null ? Export(item, folder, settings) : [Fail(udi.ToString(), "Item not found")];
    }

    public IEnumerable<uSyncAction> ExportAll(string folder, HandlerSettings settings, SyncUpdateCallback? callback)
    {
        var items = GetAllItems().ToList();
        var actions = new List<uSyncAction>();
        for (var i = 0; i < items.Count; i++)
        {
            callback?.Invoke(GetItemName(items[i]), i, items.Count);
            actions.AddRange(Export(items[i], folder, settings));
        }
        return actions;
    }

    /// <summary>
    ///  Serializes the item to &lt;folder&gt;/&lt;name&gt;.config (a name already taken by another
    ///  item gets its short key appended), with a clean marker beside it when asked.
    /// </summary>
    protected virtual IEnumerable<uSyncAction> Export(TObject item, string folder, HandlerSettings settings)
    {
        if (serializer is null) return [Fail(GetItemName(item), "No serializer")];

        var attempt = serializer.Serialize(item, new SyncSerializerOptions(settings.Settings));
        if (!attempt.Success || attempt.Item is null) return [Fail(GetItemName(item), "Serialization failed")];

        var name = GetItemPath(item, settings.GuidNames, settings.UseFlatStructure);
        var file = syncFileService.GetAbsPath(Path.Combine(folder, name + ".config"));
        if (File.Exists(file) && XElement.Load(file).GetKey() != attempt.Item.GetKey())
            file = syncFileService.GetAbsPath(Path.Combine(folder, $"{name}_{item.Key.ToShortKeyString(8)}.config"));

        syncFileService.SaveXElement(attempt.Item, file);
        if (settings.CreateClean)
        {
            var marker = attempt.Item.GetKey().MakeEmpty(SyncActionType.Clean, attempt.Item.GetAlias());
            marker.Add(new XAttribute("itemType", attempt.Item.Name.LocalName));
            syncFileService.SaveXElement(marker, Path.Combine(Path.GetDirectoryName(file)!, Path.GetFileNameWithoutExtension(file) + "_clean.config"));
        }

        return [MakeAction(true, ChangeType.Export, attempt.Item, file)];
    }

    public IList<OrderedNodeInfo> LoadOrderedNodes(string folder)
    {
        var path = syncFileService.GetAbsPath(folder);
        if (!Directory.Exists(path)) return [];

        return Directory.GetFiles(path, "*.config", SearchOption.AllDirectories)
            .Select(file => (file, node: XElement.Load(file)))
            .Select(x => new OrderedNodeInfo
            {
                FileName = x.file,
                Key = x.node.GetKey(),
                Alias = x.node.GetAlias(),
                // clean markers go last, after every item they might keep.
                Level = IsClean(x.node) ? int.MaxValue : x.node.Attribute("Level").ValueOrDefault(0),
                HandlerAlias = Alias,
            })
            .OrderBy(x => x.Level)
            .ThenBy(x => x.FileName, StringComparer.Ordinal)
            .ToList();
    }

    public IEnumerable<uSyncAction> ReportFile(string file, HandlerSettings settings)
    {
        var node = syncFileService.LoadXElement(file);
        if (serializer is null) return [Fail(node.GetAlias(), "No serializer")];

        if (IsClean(node))
        {
            var deletes = GetOrphans(node, file)
                .Select(x => uSyncActionHelper<TObject>.ReportAction(ChangeType.Delete, serializer.ItemAlias(x), string.Empty, string.Empty, x.Key, Alias, "Not in the pack"));
            return [MakeAction(true, ChangeType.Clean, node, file), .. deletes];
        }

        return [MakeAction(true, serializer.IsCurrent(node, Options(settings)), node, file)];
    }

    public IEnumerable<uSyncAction> ImportFile(string file, HandlerSettings settings)
    {
        var node = syncFileService.LoadXElement(file);
        if (serializer is null) return [Fail(node.GetAlias(), "No serializer")];
        if (IsClean(node)) return [MakeAction(true, ChangeType.Clean, node, file)];

        return [Import(node, file, settings)];
    }

    public uSyncAction ImportSecondPass(uSyncAction action, HandlerSettings settings)
    {
        if (serializer is null || !File.Exists(action.FileName)) return action;

        var node = syncFileService.LoadXElement(action.FileName);
        return IsClean(node) ? action : Import(node, action.FileName, settings);
    }

    /// <summary>
    ///  The stand-in handlers have nothing left to do after an import.
    /// </summary>
    public virtual IEnumerable<uSyncAction> ProcessPostImport(IEnumerable<uSyncAction> actions, HandlerSettings settings)
        => [];

    public IEnumerable<uSyncAction> ProcessClean(uSyncAction action, HandlerSettings settings)
    {
        if (serializer is null || !File.Exists(action.FileName)) return [];

        var actions = new List<uSyncAction>();
        foreach (var orphan in GetOrphans(syncFileService.LoadXElement(action.FileName), action.FileName))
        {
            DeleteViaService(orphan);
            actions.Add(uSyncActionHelper<TObject>.ReportAction(ChangeType.Delete, serializer.ItemAlias(orphan), string.Empty, string.Empty, orphan.Key, Alias, "Removed (not in the pack)"));
        }
        return actions;
    }

    /// <summary>
    ///  Every item of the handler's type on this site, parents before children.
    /// </summary>
    protected virtual IEnumerable<TObject> GetAllItems() => [];

    /// <summary>
    ///  The direct children of an item (for clean markers).
    /// </summary>
    protected virtual IEnumerable<TObject> GetChildren(TObject item) => [];

    protected virtual void DeleteViaService(TObject item) => serializer?.DeleteItem(item);

    private uSyncAction Import(XElement node, string file, HandlerSettings settings)
    {
        var options = Options(settings);
        var change = serializer!.IsCurrent(node, options);
        if (change == ChangeType.NoChange) return MakeAction(true, change, node, file);

        var attempt = serializer.Deserialize(node, options);
        var action = MakeAction(attempt.Success, attempt.Success ? change : ChangeType.NoChange, node, file);
        if (!attempt.Success) action.Message = attempt.Name;
        return action;
    }

    /// <summary>
    ///  Children of the marker's item whose keys are in none of the item files beside the marker.
    /// </summary>
    private IEnumerable<TObject> GetOrphans(XElement marker, string markerFile)
    {
        var parent = serializer!.FindItem(marker.GetKey());
        if (parent is null) return [];

        var keys = Directory.GetFiles(Path.GetDirectoryName(markerFile)!, "*.config")
            .Where(x => !x.EndsWith("_clean.config", StringComparison.OrdinalIgnoreCase))
            .Select(x => XElement.Load(x).GetKey())
            .ToHashSet();
        return GetChildren(parent).Where(x => !keys.Contains(x.Key)).ToList();
    }

    private static bool IsClean(XElement node)
        => node.Name.LocalName == "Empty" && node.Attribute("Change")?.Value == SyncActionType.Clean.ToString();

    private static SyncSerializerOptions Options(HandlerSettings settings) => new(settings.Settings);

    /// <summary>
    ///  An action named by the node's alias, with the absolute file name.
    /// </summary>
    private uSyncAction MakeAction(bool success, ChangeType change, XElement node, string file)
        => new()
        {
            Success = success,
            Change = change,
            Name = node.GetAlias(),
            key = node.GetKey(),
            FileName = syncFileService.GetAbsPath(file),
            HandlerAlias = Alias,
            ItemType = node.Name.LocalName,
        };

    private uSyncAction Fail(string name, string message)
        => new() { Success = false, Name = name, HandlerAlias = Alias, ItemType = ItemType, Message = message };

    /// <summary>
    ///  The file-name stem for an item: its key with guid names, otherwise its safe name.
    /// </summary>
    protected virtual string GetItemPath(TObject item, bool useGuid, bool isFlat)
        => useGuid ? item.Key.ToString() : GetItemName(item).ToSafeFileName(shortStringHelper);

    /// <summary>
    ///  The item's display name.
    /// </summary>
    protected virtual string GetItemName(TObject item)
        => item is IUmbracoEntity entity && !string.IsNullOrWhiteSpace(entity.Name)
            ? entity.Name
            : item.Key.ToString();
}

public class SyncHandlerCollectionBuilder
    : LazyCollectionBuilderBase<SyncHandlerCollectionBuilder, SyncHandlerCollection, ISyncHandler>
{
    protected override SyncHandlerCollectionBuilder This => this;
}

/// <summary>
///  Every handler found in the loaded assemblies.
/// </summary>
public class SyncHandlerCollection : BuilderCollectionBase<ISyncHandler>
{
    public SyncHandlerCollection(Func<IEnumerable<ISyncHandler>> items)
        : base(items)
    { }
}

/// <summary>
///  Picks handlers for a set, with the settings each has in that set.
/// </summary>
public class SyncHandlerFactory
{
    private readonly SyncHandlerCollection _handlers;
    private readonly IOptionsMonitor<uSyncHandlerSetSettings> _setSettings;
    private readonly uSyncConfigService _configService;

    public SyncHandlerFactory(
        SyncHandlerCollection handlers,
        IOptionsMonitor<uSyncHandlerSetSettings> setSettings,
        uSyncConfigService configService)
    {
        _handlers = handlers;
        _setSettings = setSettings;
        _configService = configService;
    }

    public string DefaultSet => _configService.Settings.DefaultSet;

    /// <summary>
    ///  The handlers of the set, in priority order (then alias), that are enabled (unless disabled
    ///  ones are asked for), in one of the groups and allowed to do the action.
    /// </summary>
    public IEnumerable<HandlerConfigPair> GetValidHandlers(SyncHandlerOptions options)
    {
        var setName = string.IsNullOrWhiteSpace(options.Set) ? DefaultSet : options.Set;
        var set = _setSettings.Get(setName);
        var groups = GetGroups(options.Group);

        var valid = new List<HandlerConfigPair>();
        foreach (var handler in _handlers.OrderBy(x => x.Priority).ThenBy(x => x.Alias, StringComparer.OrdinalIgnoreCase))
        {
            var settings = GetSettings(handler, set);

            if (!options.IncludeDisabled && !settings.Enabled) continue;
            if (groups.Length > 0 && !groups.InvariantContains(settings.Group)) continue;
            if (!IsAllowed(settings, options.Action)) continue;

            valid.Add(new HandlerConfigPair(handler, settings));
        }

        return valid;
    }

    /// <summary>
    ///  The first valid handler for an entity type, or null.
    /// </summary>
    public HandlerConfigPair? GetValidHandlerByEntityType(string entityType, SyncHandlerOptions options)
        => GetValidHandlers(options).FirstOrDefault(x => x.Handler.EntityType.InvariantEquals(entityType));

    private static string[] GetGroups(string? group)
    {
        if (string.IsNullOrWhiteSpace(group)) return [];
        var groups = group.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return groups.InvariantContains("all") ? [] : groups;
    }

    private static bool IsAllowed(HandlerSettings settings, HandlerActions action)
        => action == HandlerActions.All
            || settings.Actions is null
            || settings.Actions.Length == 0
            || settings.Actions.InvariantContains("All")
            || settings.Actions.InvariantContains(action.ToString());

    /// <summary>
    ///  The handler's own entry if the set has one, else the set's defaults; Settings are laid over
    ///  the defaults' Settings; disabled when the set lists the alias; the group falls back to the
    ///  handler's own.
    /// </summary>
    private static HandlerSettings GetSettings(ISyncHandler handler, uSyncHandlerSetSettings set)
    {
        var defaults = set.HandlerDefaults ?? new HandlerSettings();
        var own = set.Handlers?.FirstOrDefault(x => x.Key.InvariantEquals(handler.Alias)).Value;
        var source = own ?? defaults;

        var settings = new HandlerSettings
        {
            Enabled = source.Enabled,
            Actions = source.Actions ?? [],
            FailOnMissingParent = source.FailOnMissingParent,
            GuidNames = source.GuidNames,
            UseFlatStructure = source.UseFlatStructure,
            CreateClean = source.CreateClean,
            Group = source.Group,
            Settings = new Dictionary<string, string>(defaults.Settings ?? [], StringComparer.OrdinalIgnoreCase),
        };

        if (own?.Settings is not null)
        {
            foreach (var setting in own.Settings)
                settings.Settings[setting.Key] = setting.Value;
        }

        if (set.DisabledHandlers?.InvariantContains(handler.Alias) == true)
            settings.Enabled = false;

        if (string.IsNullOrWhiteSpace(settings.Group))
            settings.Group = handler.Group;

        return settings;
    }
}
