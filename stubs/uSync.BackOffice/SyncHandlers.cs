// Stand-in for the sync library's uSync.BackOffice.SyncHandlers namespace (not available here): the
// handler interface, attribute and base class, the handler options and the factory that picks the
// handlers of a set by group, action and settings. Exporting items and looking up dependencies are
// left to later work.
using System.Reflection;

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

    public IEnumerable<uSyncAction> Export(Udi udi, string folder, HandlerSettings settings)
        => throw new NotSupportedException("Exporting items is not done by this stand-in yet.");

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
