/*
 * Shared base for restore point processing strategies. Each step is a method that takes a
 * SyncProcessingRequest and returns an Attempt wrapping a step response, and each subclass
 * arranges steps into Actions. CreationSteps gives the create sequence: make the working folder,
 * export items, add optional files and media, save a per-page report, write the restore record
 * into the folder and zip it, then merge the reports, save the database row and clear temporary
 * data. Extract retrieves an existing archive and Validate checks the pack. Sync pack calls are
 * scoped to the configured restore set and groups, read fresh on each call.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using System.Text.RegularExpressions;

using Umbraco.Cms.Core;

using uSync.BackOffice;
using uSync.BackOffice.SyncHandlers;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.Extensions;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Services;

using static uSync.Expansions.Core.uSyncExpansions;

namespace uSync.Expansions.Core.Restore.Strategies;
internal abstract class SyncRestoreStrategyBase
{
    protected readonly ILogger<SyncRestoreStrategyBase> _logger;
    protected readonly SyncHandlerFactory _syncHandlerFactory;
    protected readonly SyncPackFileService _syncPackFileService;
    protected readonly SyncPackService _syncPackService;
    protected readonly ISyncRestorePointService _restorePointService;
    protected readonly ISyncProcessingStorageService _storageService;

    /// <summary>
    /// The OnChange callback below replaces this, so each step reads the current RestoreSet and
    /// RestoreGroups when it runs, not the values at construction.
    /// </summary>
    protected RestorePointOptions _restoreOptions;

    /// <summary>
    /// The actions that make up the restore point strategy
    /// </summary>
    public IList<SyncProcessingAction> Actions { get; protected set; }

    public SyncRestoreStrategyBase(
        ILogger<SyncRestoreStrategyBase> logger,
        IOptionsMonitor<RestorePointOptions> optionsMonitor,
        SyncHandlerFactory syncHandlerFactory,
        ISyncRestorePointService restorePointService,
        ISyncProcessingStorageService storageService,
        SyncPackFileService syncPackFileService,
        SyncPackService syncPackService)
    {
        _logger = logger;

        _restoreOptions = optionsMonitor.CurrentValue;
        optionsMonitor.OnChange((o) =>
        {
            _restoreOptions = o;
        });

        _syncHandlerFactory = syncHandlerFactory;
        _restorePointService = restorePointService;
        _syncPackFileService = syncPackFileService;
        _syncPackService = syncPackService;

        _storageService = storageService;

        // This abstract call runs inside the base constructor, before the subclass constructor
        // body. Overrides can use the fields assigned above, but not fields the subclass sets
        // itself.
        Actions = InitializeActions();
    }

    protected abstract List<SyncProcessingAction> InitializeActions();

    protected async Task<Attempt<SyncProcessingStepResponse>> PerformSyncPackAction(
        SyncProcessingRequest request,
        Func<SyncPackRequest, SyncPackResponse> action)
    {
        // Every sync pack call is scoped to this request's restore folder and the configured set
        // and groups; the call itself runs synchronously and is only wrapped as a finished task.
        // An unsuccessful response (e.g. a cancelled validation) fails the step.
        var response = action.Invoke(request.ToSyncPackRequest(GetFolder(request), _restoreOptions.RestoreSet, _restoreOptions.RestoreGroups));
        if (!response.Success) return await Task.FromResult(Attempt.Fail(response.ToStepResponse(request), new Exception(response.Message)));
        return await Task.FromResult(Attempt.Succeed(response.ToStepResponse(request)));
    }

    protected string GetFolder(SyncProcessingRequest request)
        => _restorePointService.GetRestoreFolder(request.Id);

    /// <summary>
    /// Filters handlers by the same restore set and groups that PerformSyncPackAction passes to
    /// sync pack requests.
    /// </summary>
    protected List<HandlerConfigPair> GetHandlers()
        => _syncHandlerFactory.GetValidHandlers(new SyncHandlerOptions
        {
            Set = _restoreOptions.RestoreSet,
            Group = _restoreOptions.RestoreGroups
        }).ToList();

    /// <summary>
    /// The order matters. Initialize makes the folder every later step writes into. Reporting saves
    /// the report_* entries that Complete merges. Compress writes the restore file into the folder
    /// and zips it before Complete's clean-up can delete that folder.
    /// </summary>
    protected List<SyncProcessingStep> CreationSteps() =>
    [
        new SyncProcessingStep("Initialize", "Initializing", "icon-settings usync-cogs", Initialize),
        new SyncProcessingStep("Export", "Exporting", "icon-box usync-jump", Export),
        new SyncProcessingStep("Files", "Getting files", "icon-script", ExportFiles),
        new SyncProcessingStep("Media", "Grabbing Media", "icon-pictures-alt-2", ExportMedia),
        new SyncProcessingStep("Reporting", "Reporting", "icon-slideshow", SaveResults),
        new SyncProcessingStep("Compress", "Compressing", "icon-box", ZipArchive),
        new SyncProcessingStep("Complete", "Done", "icon-check", Complete)
    ];

    protected async Task<Attempt<SyncProcessingStepResponse>> ExportFiles(SyncProcessingRequest request)
    {
        // Off unless the request's options hold IncludeFiles true. A skipped step still succeeds,
        // so the sequence carries on.
        var include = request.Options.ValueOrDefault("IncludeFiles", false);
        if (!include) return Attempt.Succeed(new SyncProcessingStepResponse(request, true));

        var restorePointFolder = GetFolder(request);

        // The convention folders, exclusions and replacements are copied into lists and exported
        // into this request's restore folder.
        var filesOptions = new SyncPackFileOptions
        {
            Folders = Conventions.KnownFolders.ToList(),
            Exclusions = Conventions.KnownExclusions.ToList(),
            Replacements = Conventions.KnownReplacements.ToList()
        };

        return await Task.FromResult(Attempt.Succeed(_syncPackService.ExportFiles(restorePointFolder, filesOptions).ToStepResponse(request)));
    }

    protected async Task<Attempt<SyncProcessingStepResponse>> ExportMedia(SyncProcessingRequest request)
    {
        // Defaults to false. QueueCreate sets it from its includeMedia argument.
        var include = request.Options.ValueOrDefault("IncludeMedia", false);
        if (!include) return Attempt.Succeed(new SyncProcessingStepResponse(request, true));

        return await PerformSyncPackAction(
            request,
            _syncPackService.ExportAllMedia);
    }

    protected async Task<Attempt<SyncProcessingStepResponse>> Initialize(SyncProcessingRequest request)
    {
        _logger.LogDebug("Creating restore point folder");
        // An existing folder is left as it is, so this step can run against a folder that already
        // holds files.
        _restorePointService.CreateRestoreFolder(request.Id);

        return await Task.FromResult(
            Attempt.Succeed(new SyncProcessingStepResponse(request, true)
            {
                Message = "Complete",
                Options = request.Options
            }));
    }


    protected async Task<Attempt<SyncProcessingStepResponse>> Export(SyncProcessingRequest request)
        => await PerformSyncPackAction(request, _syncPackService.Export);

    protected async Task<Attempt<SyncProcessingStepResponse>> ZipArchive(SyncProcessingRequest request)
    {
        // The record is serialised as JSON into the restore file inside the working folder before
        // compressing, so the zip contains it alongside the exported items.
        var restorePoint = CreateRestorePoint(request);

        // write the restore file out so that we can zip it up.
        var restoreFile = Path.Combine(_restorePointService.GetRestoreFolder(request.Id), uSyncRestorePoints.RestoreFile);
        _syncPackFileService.SaveInPack(restoreFile, JsonConvert.SerializeObject(restorePoint));

        _logger.LogDebug("Compressing Restore point");
        _restorePointService.CreateArchive(request.Id);


        return await Task.FromResult(Attempt.Succeed(
            new SyncProcessingStepResponse(request, true)
            {
                Message = "Compressed"
            }));
    }

    protected async Task<Attempt<SyncProcessingStepResponse>> Complete(SyncProcessingRequest request)
    {
        _logger.LogDebug("Completing restore point");

        // Merging has to come before the clean-up below, which deletes the working folder and
        // calls RemoveStorage for this key. HasChanges is true once CountChanges finds at least
        // one change in the merged actions.
        var changes = await MakeFinalResults(request);

        // add the restore point into the DB.
        _restorePointService.Save(CreateRestorePoint(request));

        if (request.Options.ValueOrDefault(uSyncRestorePoints.Options.RestoreClean, true))
        {
            _restorePointService.CleanRestoreTemp(request.Id);
        }

        return Attempt.Succeed(
            new SyncProcessingStepResponse(request, true)
            {
                // needs to match "Complete" in the front end
                // so that the front end knows it is done
                // when the final step is complete and returns this very message.
                Message = "Complete",
                ProducedReport = false,
                HasChanges = changes > 0
            });
    }

    /// <summary>
    /// Created is taken at each call, so the copy zipped by ZipArchive and the row saved by
    /// Complete carry their own times. A null user becomes "Admin". MachineId is left unset so Save
    /// stamps this instance.
    /// </summary>
    protected RestorePoint CreateRestorePoint(SyncProcessingRequest request)
        => new()
        {
            Key = request.Id,
            Action = request.Source,
            Name = request.Title,
            User = request.User ?? "Admin",
            Created = DateTime.Now
        };

    protected async Task<Attempt<SyncProcessingStepResponse>> Validate(SyncProcessingRequest request)
    {
        return await PerformSyncPackAction(request, _syncPackService.ValidatePack);
    }

    protected async Task<Attempt<SyncProcessingStepResponse>> Extract(SyncProcessingRequest request)
    {
        // A missing archive throws instead of returning a failed attempt.
        if (!_restorePointService.HasZip(request.Id))
            throw new Exception("Missing the zip file");

        _restorePointService.RetrieveArchive(request.Id);
        return await Task.FromResult(
            Attempt.Succeed(new SyncProcessingStepResponse(request, true)
            {
                StepComplete = true
            })
        );
    }
    protected async Task<Attempt<SyncProcessingStepResponse>> SaveResults(SyncProcessingRequest request)
    {

        // Reads report actions from the working folder under the same set and groups as the
        // export.
        var report = _syncPackService.GetReportActions(
            request.ToSyncPackRequest(GetFolder(request), _restoreOptions.RestoreSet, _restoreOptions.RestoreGroups)
        );


        // Keyed by page, e.g. page 2 gives "report_2", so each page of a paged step keeps its own
        // entry. MakeFinalResults later collects these and clears report_*.json.
        await _storageService.SaveToStorage(
            request.Id,
            $"report_{request.Action.Page}",
            new Dictionary<string, object>
            {
                { "actions", report.Actions }
            });

        return Attempt.Succeed(report.ToStepResponse(request));
    }

    protected async Task<int> MakeFinalResults(SyncProcessingRequest request)
    {
        // Gathers every stored result for this request. The merged list is saved as "final" for
        // GetReportActions, then the per-page reports are cleared.
        var results = _storageService.GetResults(request.Id);

        // Merge the uSyncActions into a single list.
        var actions = MergeResults(results);

        // save the report!
        await _storageService.SaveToStorage(request.Id, "final", new Dictionary<string, object>
        {
            { "results", actions }
        });

        // clear out the report files.
        _storageService.ClearStorage(request.Id, "report_*.json");

        return actions.CountChanges();
    }

    /// <summary>
    ///  Merge the results together into a single collection.
    /// </summary>
    /// <param name="results"></param>
    protected static IEnumerable<uSyncAction> MergeResults(List<Dictionary<string, object>> results)
    {
        // Entries without an "actions" key are skipped. Each actions value is re-read from its
        // text form into uSyncAction objects.
        var allActions = new List<uSyncAction>();
        foreach (var result in results)
        {
            if (result.ContainsKey("actions"))
            {
                var actions = JsonConvert.DeserializeObject<List<uSyncAction>>(result["actions"].ToString());
                allActions.AddRange(actions);
            }
        }

        // Duplicates share a key and file name and keep the first occurrence in the order
        // GetResults returned. For example, the same item reported on pages 1 and 2 is counted
        // once.
        return allActions.DistinctBy(x => $"{x.key}_{x.FileName}");
    }
}
