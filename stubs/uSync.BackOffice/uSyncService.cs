// Stand-in for the sync library's uSync.BackOffice namespace (not available here): uSyncService,
// the service that exports, reports and imports whole folders and pages of sync files, handing
// each file to the handler that wrote it.
using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.BackOffice.SyncHandlers;
using uSync.Core;

namespace uSync.BackOffice;

public class uSyncService
{
    private readonly SyncHandlerFactory _handlerFactory;
    private readonly SyncFileService _fileService;
    private readonly uSyncConfigService _configService;

    public uSyncService(SyncHandlerFactory handlerFactory, SyncFileService fileService, uSyncConfigService configService)
    {
        _handlerFactory = handlerFactory;
        _fileService = fileService;
        _configService = configService;
    }

    /// <summary>
    ///  True when any of the folders has files directly in it (not only in handler subfolders).
    /// </summary>
    public bool HasRootFiles(string[] folders)
        => folders.Any(folder => _fileService.GetFiles(folder, "*.*").Any());

    /// <summary>
    ///  Exports every item of one handler into &lt;first folder&gt;/&lt;handler folder&gt;, whatever
    ///  the options' paging says.
    /// </summary>
    public IEnumerable<uSyncAction> ExportHandler(string handler, uSyncPagedImportOptions options)
    {
        var pair = GetHandler(handler, options);
        if (pair is null) return [];

        var folder = Path.Combine(options.Folders.FirstOrDefault() ?? _configService.GetFolders()[0], pair.Handler.DefaultFolder);
        return pair.Handler.ExportAll(folder, WithSettings(pair.Settings, options.Settings), options.Callbacks?.Update).ToList();
    }

    /// <summary>
    ///  The sync files of one handler in the folders, in import order.
    /// </summary>
    public IList<OrderedNodeInfo> LoadOrderedNodes(ISyncHandler handler, string[] handlerFolders)
        => handlerFolders.SelectMany(handler.LoadOrderedNodes).ToList();

    /// <summary>
    ///  The sync files in the folders, each given to the handler whose items have its element name
    ///  (a clean marker goes by its itemType), in handler priority and then import order.
    /// </summary>
    public IList<OrderedNodeInfo> LoadOrderedNodes(string[] folders)
    {
        var handlers = _handlerFactory.GetValidHandlers(new SyncHandlerOptions()).Select(x => x.Handler).ToList();
        var nodes = new List<(int Priority, OrderedNodeInfo Node)>();
        foreach (var handler in handlers)
        {
            foreach (var node in folders.SelectMany(handler.LoadOrderedNodes))
            {
                var xml = System.Xml.Linq.XElement.Load(node.FileName);
                var itemType = xml.Attribute("itemType")?.Value ?? xml.Name.LocalName;
                if (itemType == handler.ItemType && !nodes.Any(x => x.Node.FileName == node.FileName))
                    nodes.Add((handler.Priority, node));
            }
        }
        return nodes.OrderBy(x => x.Priority).ThenBy(x => x.Node.Level).Select(x => x.Node).ToList();
    }

    /// <summary>
    ///  Reports the options' page of the nodes (all of them when PageSize is 0); total is the
    ///  count of all nodes.
    /// </summary>
    public IEnumerable<uSyncAction> ReportPartial(IList<OrderedNodeInfo> orderedNodes, uSyncPagedImportOptions options, out int total)
    {
        total = orderedNodes.Count;
        return ForPage(orderedNodes, options, "Reporting", (handler, settings, node) => handler.ReportFile(node.FileName, settings));
    }

    /// <summary>
    ///  Reports every handler of the set over &lt;folder&gt;/&lt;handler folder&gt;.
    /// </summary>
    public IEnumerable<uSyncAction> Report(string folder, SyncHandlerOptions handlerOptions, uSyncCallbacks? callbacks)
    {
        var actions = new List<uSyncAction>();
        foreach (var pair in _handlerFactory.GetValidHandlers(handlerOptions))
        {
            var nodes = pair.Handler.LoadOrderedNodes(Path.Combine(folder, pair.Handler.DefaultFolder));
            for (var i = 0; i < nodes.Count; i++)
            {
                callbacks?.Update($"Reporting {nodes[i].Alias}", i, nodes.Count);
                actions.AddRange(pair.Handler.ReportFile(nodes[i].FileName, pair.Settings));
            }
        }
        return actions;
    }

    /// <summary>
    ///  Imports the options' page of the nodes; total is the count of all nodes.
    /// </summary>
    public IEnumerable<uSyncAction> ImportPartial(IList<OrderedNodeInfo> orderedNodes, uSyncPagedImportOptions options, out int total)
    {
        total = orderedNodes.Count;
        return ForPage(orderedNodes, options, "Importing", (handler, settings, node) => handler.ImportFile(node.FileName, settings));
    }

    /// <summary>
    ///  Second pass over the options' page of the actions (clean markers and actions of no
    ///  handler are skipped).
    /// </summary>
    public IEnumerable<uSyncAction> ImportPartialSecondPass(IEnumerable<uSyncAction> actions, uSyncPagedImportOptions options)
    {
        var results = new List<uSyncAction>();
        foreach (var action in Page(actions.ToList(), options).Where(x => x.Change != ChangeType.Clean))
        {
            var pair = GetHandler(action.HandlerAlias, options);
            if (pair is not null)
                results.Add(pair.Handler.ImportSecondPass(action, WithSettings(pair.Settings, options.Settings)));
        }
        return results;
    }

    /// <summary>
    ///  Post-import for the successful, changed, file-backed actions, per handler.
    /// </summary>
    public IEnumerable<uSyncAction> ImportPartialPostImport(IEnumerable<uSyncAction> actions, uSyncPagedImportOptions options)
    {
        var results = new List<uSyncAction>();
        foreach (var group in actions.Where(x => x.Success && x.Change > ChangeType.NoChange && x.Change != ChangeType.Clean && !string.IsNullOrWhiteSpace(x.FileName))
            .GroupBy(x => x.HandlerAlias))
        {
            var pair = GetHandler(group.Key, options);
            if (pair is not null)
                results.AddRange(pair.Handler.ProcessPostImport(group, WithSettings(pair.Settings, options.Settings)));
        }
        return results;
    }

    /// <summary>
    ///  Runs each clean marker: removes what it leaves out and returns the delete actions.
    /// </summary>
    public IEnumerable<uSyncAction> ImportPostCleanFiles(IEnumerable<uSyncAction> cleanActions, uSyncPagedImportOptions options)
    {
        var results = new List<uSyncAction>();
        foreach (var action in cleanActions.Where(x => x.Change == ChangeType.Clean))
        {
            var pair = GetHandler(action.HandlerAlias, options);
            if (pair is not null)
                results.AddRange(pair.Handler.ProcessClean(action, WithSettings(pair.Settings, options.Settings)));
        }
        return results;
    }

    /// <summary>
    ///  Ends a bulk import. The in-memory services keep no caches to refresh and nothing listens
    ///  for the end of an import, so there is nothing to do.
    /// </summary>
    public void FinishBulkProcess(HandlerActions action, IEnumerable<uSyncAction> actions)
    { }

    private List<uSyncAction> ForPage(IList<OrderedNodeInfo> nodes, uSyncPagedImportOptions options, string verb,
        Func<ISyncHandler, HandlerSettings, OrderedNodeInfo, IEnumerable<uSyncAction>> work)
    {
        var actions = new List<uSyncAction>();
        var page = Page(nodes, options);
        for (var i = 0; i < page.Count; i++)
        {
            options.Callbacks?.Update($"{verb} {page[i].Alias}", i, page.Count);
            var pair = GetHandler(page[i].HandlerAlias, options);
            if (pair is null)
            {
                actions.Add(new uSyncAction { Success = false, Name = page[i].Alias, key = page[i].Key, FileName = page[i].FileName, HandlerAlias = page[i].HandlerAlias, Message = "No handler" });
                continue;
            }
            actions.AddRange(work(pair.Handler, WithSettings(pair.Settings, options.Settings), page[i]));
        }
        return actions;
    }

    private static List<T> Page<T>(IList<T> items, uSyncPagedImportOptions options)
        => options.PageSize > 0
            ? items.Skip(options.PageNumber * options.PageSize).Take(options.PageSize).ToList()
            : items.ToList();

    /// <summary>
    ///  The handler by alias in the options' set (an already chosen handler, so disabled ones count).
    /// </summary>
    private HandlerConfigPair? GetHandler(string alias, uSyncPagedImportOptions options)
        => _handlerFactory.GetValidHandlers(new SyncHandlerOptions(options.HandlerSet) { IncludeDisabled = true })
            .FirstOrDefault(x => string.Equals(x.Handler.Alias, alias, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    ///  A copy of the handler's settings with the options' settings laid over them.
    /// </summary>
    private static HandlerSettings WithSettings(HandlerSettings settings, Dictionary<string, string>? extra)
    {
        var copy = new HandlerSettings
        {
            Enabled = settings.Enabled,
            Actions = settings.Actions,
            FailOnMissingParent = settings.FailOnMissingParent,
            GuidNames = settings.GuidNames,
            UseFlatStructure = settings.UseFlatStructure,
            CreateClean = settings.CreateClean,
            Group = settings.Group,
            Settings = new(settings.Settings ?? [], StringComparer.OrdinalIgnoreCase),
        };
        foreach (var setting in extra ?? [])
            copy.Settings[setting.Key] = setting.Value;
        return copy;
    }
}
