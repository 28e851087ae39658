/*
 * Keeps restore point rows in the database in step with archives on disk, and turns user requests
 * into queued processing requests. The Queue methods build a SyncProcessingRequest that names a
 * strategy, enqueue it, and return a key at once. The strategies run later and call back into the
 * folder, archive, clean-up and Save methods here. A restore point's key is also its working
 * folder name and the name of its zip under one temp restore root. Scan reconciles the database
 * with the file manager's archives.
 */
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Extensions;

using uSync.BackOffice;
using uSync.BackOffice.Services;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Notifications;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Processing.Extensions;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Notifications;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Queue.Services;
using uSync.Expansions.Core.Restore.IO;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Persistence;
using uSync.Expansions.Core.Restore.Persistence.Models;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Restore.Strategies;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Restore.Services;

/// <summary>
///  Restore point service adds onto the base service 
///  so we can save / create / load from the database.
/// </summary>
internal sealed class SyncRestorePointService : SyncBaseService<RestorePoint, RestorePointDto>, ISyncRestorePointService
{
    private readonly IRestorePointRepository _repository; // the local type as we have other functions we want

    private readonly ISyncQueueService _syncQueueService;

    private readonly ISyncProcessingStorageService _syncProcessingStorageService;

    private readonly SyncFileService _fileService;
    private readonly RestoreFileManager _fileManager;

    /// <summary>
    /// Resolved once in the constructor from the temp sync path; every working folder and zip path
    /// is this root combined with a restore point's key.
    /// </summary>
    private readonly string _restoreFolder;
    private readonly ISyncInstanceService _instanceService;

    public SyncRestorePointService(
        ICoreScopeProvider scopeProvider,
        IRestorePointRepository repository,
        ILogger<SyncBaseService<RestorePoint, RestorePointDto>> logger,
        CompleteManager completeManager,
        ISyncInstanceService instanceService,
        ISyncQueueService syncQueueService,
        ISyncProcessingStorageService syncProcessingStorageService,
        IHostingEnvironment hostingEnvironment,
        SyncFileService fileService,
        RestoreFileManager fileManager)
        : base(scopeProvider, repository, logger, completeManager, "uSyncRestore", "1.0")
    {
        _repository = repository;

        _syncQueueService = syncQueueService;
        _syncProcessingStorageService = syncProcessingStorageService;

        _restoreFolder = hostingEnvironment.GetTempSyncPath(uSyncRestorePoints.RestoreFolder);

        _fileService = fileService;

        _fileManager = fileManager;
        _instanceService = instanceService;
    }

    /// <inheritdoc />
    public override RestorePoint Save(RestorePoint item)
    {
        // A record without a machine id is stamped with this instance's stamp and display name. A
        // record that already carries one keeps it, even when it comes from another machine.
        if (string.IsNullOrWhiteSpace(item.MachineId))
        {
            item.MachineId = _instanceService.GetInstanceStamp();
            item.MachineName = _instanceService.GetInstanceDisplayName();
        }

        return base.Save(item);
    }

    public void DeleteByKey(Guid key)
    {
        // The row removal gets its own scope, which is completed even when no row matches. The
        // file clean-up that follows runs whatever the database held, so a key with only an
        // archive or folder is still cleared.
        using (var scope = scopeProvider.CreateCoreScope())
        {
            var existing = _repository.GetByKey(key);
            if (existing != null)
            {
                _repository.Delete(existing.Id);
            }
            scope.Complete();
        }

        // delete the archive and any restore folder that is present.
        _fileManager.DeleteArchive(key);
        _fileManager.DeleteRestoreFolder(key);
    }

    /// <inheritdoc />
    public Attempt<Guid> QueueCreate(Guid id, string name, string source, bool includeMedia, string user)
    {
        // Guid.Empty makes a fresh id, so callers can pass it to have one generated. A null or
        // empty name becomes "restore point". IncludeMedia rides in Options until the ExportMedia
        // step reads it.
        var request = new SyncProcessingRequest()
        {
            Id = id == Guid.Empty ? Guid.NewGuid() : id,
            Strategy = uSyncRestorePoints.Strategies.Create,
            Title = string.IsNullOrEmpty(name) ? "restore point" : name,
            User = user,
            Source = source,
            Options = new()
            {
                { "IncludeMedia", includeMedia }
            },
        };

        var queued = request.ToQueuedItem();
        _syncQueueService.Enqueue(queued);

        // return the id of the request (and the queue item);
        return Attempt.Succeed(queued.ReferenceKey);
    }

    /// <inheritdoc />
    public Attempt<Guid> QueueReport(Guid id, string user)
    {
        // An unknown key returns a failed attempt carrying KeyNotFoundException, and nothing is
        // queued.
        var restorePoint = GetByKey(id);
        if (restorePoint == null) return Attempt.Fail(id, new KeyNotFoundException("No Report found"));

        var request = new SyncProcessingRequest()
        {
            Id = id,
            Strategy = uSyncRestorePoints.Strategies.Report,
            Title = "Reporting " + restorePoint.Name,
            User = user,
            Source = "restore"
        };

        var queued = request.ToQueuedItem();

        _syncQueueService.Enqueue(queued);

        // return the id of the request (and the queue item)
        return Attempt.Succeed(restorePoint.Key);
    }

    /// <inheritdoc />
    public Attempt<Guid> QueueRestore(Guid id, bool createRestorePoint, string user)
    {
        // As in QueueReport, an unknown key fails before anything is queued.
        var restorePoint = GetByKey(id);
        if (restorePoint == null) return Attempt.Fail(id, new KeyNotFoundException("No Report found"));


        // Creating a restore point first picks CreateAndRestore. The title is then the local time
        // to the second, not the name of the point being restored.
        var strategy = createRestorePoint ? uSyncRestorePoints.Strategies.CreateAndRestore : uSyncRestorePoints.Strategies.Restore;

        var request = new SyncProcessingRequest()
        {
            Id = id,
            Strategy = strategy,
            Title = createRestorePoint ? $"Pre restore : {DateTime.Now:yyyy-MM-dd HH:mm:ss}" : "Restoring " + restorePoint.Name,
            User = user,
            Source = "restore"
        };

        var queued = request.ToQueuedItem();

        _syncQueueService.Enqueue(queued);

        // return the id of the request (and the queue item)
        return Attempt.Succeed(restorePoint.Key);
    }

    /// <summary>
    /// Unlike QueueReport, this does not look up the restore point, sets no Source, and always runs
    /// as "Admin". It returns the queue item's ReferenceKey.
    /// </summary>
    public Attempt<Guid> GenerateReport(Guid id)
    {
        var request = new SyncProcessingRequest()
        {
            Id = id,
            Strategy = uSyncRestorePoints.Strategies.Report,
            Title = "Generate report",
            User = "Admin"
        };

        var queued = request.ToQueuedItem();

        _syncQueueService.Enqueue(queued);

        // return the id of the request (and the queue item)
        return Attempt.Succeed(queued.ReferenceKey);
    }

    public IEnumerable<uSyncAction> GetReportActions(Guid id)
    {
        // Reads the merged list that MakeFinalResults saves under "final". A missing "results"
        // entry, or a value that is not a JArray, gives an empty list rather than an error.
        var data = _syncProcessingStorageService.GetSingleResult(id, "final");
        if (!data.ContainsKey("results")) return [];

        var results = (data["results"] as Newtonsoft.Json.Linq.JArray);
        if (results is null) return [];

        return results.ToObject<List<uSyncAction>>();
    }

    /// <summary>
    /// The scope wraps only the read and is never completed. A missing key yields whatever the
    /// repository returns, and callers here test that against null.
    /// </summary>
    public RestorePoint GetByKey(Guid id)
    {
        using (var scope = scopeProvider.CreateCoreScope())
        {
            return _repository.GetByKey(id);
        }
    }

    /// <inheritdoc />
    public bool HasFiles(Guid key)
    {
        // Only the unzipped working folder counts here; HasZip checks the archive.
        var restorePointFolder = GetRestoreFolder(key);
        return _fileService.DirectoryExists(restorePointFolder);
    }

    /// <summary>
    /// Returns the same path whether the folder was just made or already existed, so calling it
    /// twice is fine.
    /// </summary>
    public string CreateRestoreFolder(Guid key)
    {
        var restorePointFolder = GetRestoreFolder(key);
        if (!_fileService.DirectoryExists(restorePointFolder))
        {
            _fileService.CreateFolder(restorePointFolder);
        }
        return restorePointFolder;
    }

    /// <summary>
    /// The key uses Guid's default hyphenated format. The folder is root/key and the archive
    /// root/key.zip.
    /// </summary>
    public string GetRestoreFolder(Guid key) => Path.Combine(_restoreFolder, key.ToString());

    public string GetRestoreArchive(Guid key) => Path.Combine(_restoreFolder, $"{key}.zip");

    /// <summary>
    /// The Complete step calls this when RestoreClean is on, which is its default. The archive is
    /// left in place.
    /// </summary>
    public void CleanRestoreTemp(Guid key)
    {
        // clean out any restore folders (normally done after an archive has been made)
        DeleteRestoreFolder(key);

        // clean out any other storage or report files.
        _syncProcessingStorageService.RemoveStorage(key);
    }

    private void DeleteRestoreFolder(Guid key)
    {
        var restorePointFolder = GetRestoreFolder(key);
        if (_fileService.DirectoryExists(restorePointFolder))
        {
            _fileService.DeleteFolder(restorePointFolder, false);
        }
    }

    public bool HasZip(Guid key)
    {
        return _fileManager.HasArchive(key);
    }

    public void CreateArchive(Guid key)
    {
        _fileManager.CreateArchive(key);
    }

    /// <summary>
    /// The Extract step calls this after HasZip confirms an archive exists.
    /// </summary>
    public void RetrieveArchive(Guid key)
    {
        _fileManager.RetrieveArchive(key);
    }

    /// <summary>
    /// Archives are the reference. Those with no row get one, and rows with no archive are deleted.
    /// Example: archives A and B with rows B and C give (1, 1): A is added and C removed.
    /// </summary>
    public (int added, int removed) Scan()
    {
        // Listed once so the second loop's Any checks run against this snapshot instead of
        // re-reading the file manager.
        var archives = _fileManager.GetAll().ToList();

        int added = 0;
        int removed = 0;

        foreach (var archive in archives)
        {
            if (GetByKey(archive.Key) == null)
            {
                added++;
                // Goes through the Save override, so an archive record lacking a machine id is
                // stamped with this instance.
                Save(archive);
            }
        }

        // Rows are listed before deleting so removals don't change the sequence being walked. Rows
        // added by the first loop have matching archives and survive.
        foreach (var restorePoint in GetAll().ToList())
        {
            if (!archives.Any(x => x.Key == restorePoint.Key))
            {
                removed++;
                Delete(restorePoint.Id);
            }
        }

        return (added, removed);
    }
}
