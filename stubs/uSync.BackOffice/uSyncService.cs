// Stand-in for the sync library's uSync.BackOffice namespace (not available here): uSyncService,
// the service that exports, reports and imports whole folders and pages of sync files. Only the
// root-files check works yet; the export/report/import orchestration is left to later work.
using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.BackOffice.SyncHandlers;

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
    ///  Exports every item of one handler into the options' first folder.
    /// </summary>
    public IEnumerable<uSyncAction> ExportHandler(string handler, uSyncPagedImportOptions options)
        => throw new NotSupportedException("Exporting a handler is not done by this stand-in yet.");

    /// <summary>
    ///  The sync files of one handler in the folders, in import order.
    /// </summary>
    public IList<OrderedNodeInfo> LoadOrderedNodes(ISyncHandler handler, string[] handlerFolders)
        => throw new NotSupportedException("Loading ordered nodes is not done by this stand-in yet.");

    /// <summary>
    ///  The sync files of every handler in the folders, in import order.
    /// </summary>
    public IList<OrderedNodeInfo> LoadOrderedNodes(string[] folders)
        => throw new NotSupportedException("Loading ordered nodes is not done by this stand-in yet.");

    public IEnumerable<uSyncAction> ReportPartial(IList<OrderedNodeInfo> orderedNodes, uSyncPagedImportOptions options, out int total)
        => throw new NotSupportedException("Reporting is not done by this stand-in yet.");

    public IEnumerable<uSyncAction> Report(string folder, SyncHandlerOptions handlerOptions, uSyncCallbacks? callbacks)
        => throw new NotSupportedException("Reporting is not done by this stand-in yet.");

    public IEnumerable<uSyncAction> ImportPartial(IList<OrderedNodeInfo> orderedNodes, uSyncPagedImportOptions options, out int total)
        => throw new NotSupportedException("Importing is not done by this stand-in yet.");

    public IEnumerable<uSyncAction> ImportPartialSecondPass(IEnumerable<uSyncAction> actions, uSyncPagedImportOptions options)
        => throw new NotSupportedException("Importing is not done by this stand-in yet.");

    public IEnumerable<uSyncAction> ImportPartialPostImport(IEnumerable<uSyncAction> actions, uSyncPagedImportOptions options)
        => throw new NotSupportedException("Importing is not done by this stand-in yet.");

    public IEnumerable<uSyncAction> ImportPostCleanFiles(IEnumerable<uSyncAction> cleanActions, uSyncPagedImportOptions options)
        => throw new NotSupportedException("Importing is not done by this stand-in yet.");

    public void FinishBulkProcess(HandlerActions action, IEnumerable<uSyncAction> actions)
        => throw new NotSupportedException("Finishing an import is not done by this stand-in yet.");
}
