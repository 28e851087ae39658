using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Mapping;

using Umbraco.Extensions;

using uSync.BackOffice.SyncHandlers;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Processing.Strategy;
using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.Extensions;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Services;
using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core.Restore.Strategies;

/// <summary>
///  Strategy for performing a restore point to a previous point in time.
/// </summary>
internal class SyncRestoreRestoreStrategy : SyncRestoreStrategyBase, ISyncProcessingStrategy
{
    /// <summary>
    /// Used to log each restore from start to finish.
    /// </summary>
    public readonly ISyncLogEntryService _logEntryService;

    public SyncRestoreRestoreStrategy(
        ILogger<SyncRestoreRestoreStrategy> logger,
        IOptionsMonitor<RestorePointOptions> optionsMonitor,
        SyncHandlerFactory syncHandlerFactory,
        ISyncRestorePointService restorePointService,
        ISyncProcessingStorageService storageService,
        SyncPackFileService packFileService,
        SyncPackService syncPackService,
        ISyncLogEntryService syncLogEntryService)
        : base(logger, optionsMonitor, syncHandlerFactory, restorePointService, storageService, packFileService, syncPackService) => _logEntryService = syncLogEntryService;

    public string Alias => uSyncRestorePoints.Strategies.Restore;

    protected override List<SyncProcessingAction> InitializeActions() => [
            new SyncProcessingAction
            {
                Alias = "Restore",
                Steps = RestoreSteps()
            }
    ];

    /// <summary>
    ///  in heres so SyncCreateThenRestoreStrategy can reuse these steps.
    /// </summary>
    protected List<SyncProcessingStep> RestoreSteps()
        => [
            new ("Extract", "Extracting", "icon-box", Extract),
            new ("Validate", "Validating", "icon-plugin", this.Validate),
            new ("Files", "Importing files", "icon-box", ImportFiles),
            new ("Media", "Importing Media", "icon-pictures-alt-2", ImportMedia),
            new ("Import", "Importing Settings/Content", "icon-box", Import),
            new ("Finalize", "Finalizing import", "icon-box", ImportFinalize),
            new ("Complete", "Restored", "icon-slideshow", ImportResults)
        ];

    private async Task<Attempt<SyncProcessingStepResponse>> ImportFiles(SyncProcessingRequest request) {
        // The point's log entry is opened in the first import step, with status Processing, only when
        // it has none yet: on a later restore the queue has already set that entry back to Processing.
        // ImportResults marks it Completed.
        if (_logEntryService.GetByReference(request.Id) is null)
            _logEntryService.AddEntry(new SyncLogEntry() {
                ReferenceKey = request.Id,
                MessageType = "Restore",
                Name = request.Title,
                Scheduled = uSyncExpansions.Queue.ScheduledMinDate,
                Submitted = DateTime.Now,
                Status = Queue.Models.LogEntrtyStatus.Processing,
                User = request.User ?? "Background",
                Message = ""
            });

        return await this.PerformSyncPackAction(request, _syncPackService.ImportWebsiteFiles);
    }

    private async Task<Attempt<SyncProcessingStepResponse>> ImportMedia(SyncProcessingRequest request)
        => await this.PerformSyncPackAction(request, _syncPackService.ImportMedia);

    private async Task<Attempt<SyncProcessingStepResponse>> Import(SyncProcessingRequest request)
        => await this.PerformSyncPackAction(request, _syncPackService.ImportItems);

    private async Task<Attempt<SyncProcessingStepResponse>> ImportFinalize(SyncProcessingRequest request)
        => await this.PerformSyncPackAction(request, _syncPackService.ImportFinalize);

    /// <summary>
    ///  This is a bit hacky - it re-runs the report, so the import 'working' is hidden and just the changes 
    ///  are shown in the completion screen.
    /// </summary>
    private async Task<Attempt<SyncProcessingStepResponse>> ImportResults(SyncProcessingRequest request)
    {
        // The log entry is marked Completed before the report is rebuilt.
        _logEntryService.UpdateStatus(request.Id, Queue.Models.LogEntrtyStatus.Completed, "Restored");
        // make a fake pack request for our report
        var response = _syncPackService.GetReportActions(request.ToSyncPackRequest(this.GetFolder(request), _restoreOptions.RestoreSet, _restoreOptions.RestoreGroups));
        // Report actions are saved per page under "results_{page}", so the completion screen shows
        // the changes rather than the import's working output.
        await _storageService.SaveToStorage(request.Id, $"results_{request.Action.Page}", new Dictionary<string, object>
        {
            { "actions", response.Actions }
        });
        return Attempt.Succeed(response.ToStepResponse(request));
    }
}
