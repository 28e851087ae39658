/*
 * Keeps per-request queue history on disk. Each request id maps to a subfolder named by that id,
 * under uSync/queue in the host's local temp path. The pack file service loads, saves, cleans and
 * deletes the action list and named files inside that folder. GetAll recovers the request ids by
 * listing those folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using uSync.BackOffice;
using uSync.BackOffice.Services;
using uSync.Expansions.Core.Physical;

using Umbraco.Cms.Core.Hosting;

namespace uSync.Expansions.Core.Queue.Services;

/// <summary>
/// used to pass completed queue actions onto the relevant loggin systems. 
/// </summary>
internal class uSyncLogEntryHistoryService : ISyncLogHistoryService
{
    private readonly SyncPackFileService _packFileService;
    private readonly SyncFileService _syncFileService;
    private readonly string _queueFolderRoot;

    public uSyncLogEntryHistoryService(
        IHostingEnvironment hostingEnvironment,
        SyncPackFileService packFileService,
        SyncFileService syncFileService)
    {
        _packFileService = packFileService;
        // The root is made absolute once, so every request folder built from it, and every folder
        // listed by GetAll, shares the same base.
        _queueFolderRoot = System.IO.Path.GetFullPath(
            System.IO.Path.Combine(hostingEnvironment.LocalTempPath, "uSync", "queue"));
        _syncFileService = syncFileService;
    }

    /// <summary>
    /// Folder names that do not parse as a Guid are skipped, so unrelated folders under the root
    /// are left out of the result.
    /// </summary>
    public IEnumerable<Guid> GetAll()
        => _syncFileService.GetDirectories(_queueFolderRoot)
            .Select(x => System.IO.Path.GetFileName(x))
            .Where(x => Guid.TryParse(x, out _))
            .Select(x => Guid.Parse(x));

    private string GetQueuePath(Guid requestId)
        => System.IO.Path.Combine(_queueFolderRoot, requestId.ToString());

    public void SaveQueuedActions(Guid requestId, IList<uSyncAction> actions)
    {
        var folder = GetQueuePath(requestId);

        var currentActions = _packFileService.LoadActions(folder).ToList();
        var keys = actions.Select(x => x.key).ToList();
        // The merge is by key: stored actions that share a key with an incoming one are dropped
        // before the new ones are appended. For example, stored A,B plus incoming B',C is saved as
        // A,B',C.
        currentActions.RemoveAll(x => keys.Contains(x.key));
        currentActions.AddRange(actions);
        _packFileService.SaveActions(folder, currentActions);
    }

    public void ClearQueuedActions(Guid requestId)
    {
        _packFileService.CleanActions(GetQueuePath(requestId));
    }

    public void SaveToHistory(Guid requestId, string filename, string content)
    {
        // The filename is combined onto the request folder, so the content is written alongside
        // that request's saved actions.
        _packFileService.SaveInPack(System.IO.Path.Combine(GetQueuePath(requestId), filename), content);
    }

    public IList<uSyncAction> GetQueuedActions(Guid requestId)
        => _packFileService.LoadActions(GetQueuePath(requestId)).ToList();

    public void DeleteHistory(Guid requestId)
        => _packFileService.DeletePackFolder(GetQueuePath(requestId));
}
