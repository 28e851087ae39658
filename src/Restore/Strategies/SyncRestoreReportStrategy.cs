/*
 * Builds a report of what a restore point holds and what it would change. Its single Report action
 * extracts and validates the point, then reports item changes and website file changes through the
 * sync pack service. It saves the results and finishes by totalling them, which tells the caller
 * whether there are any changes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;

using uSync.BackOffice.SyncHandlers;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Processing.Strategy;
using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.Extensions;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Restore.Strategies;

/// <summary>
///  Strategy Report - shows a report of all the changes in a restore point (and the files)
/// </summary>
internal class SyncRestoreReportStrategy : SyncRestoreStrategyBase, ISyncProcessingStrategy
{
    public string Alias => uSyncRestorePoints.Strategies.Report;

    public SyncRestoreReportStrategy(
        ILogger<SyncRestoreReportStrategy> logger,
        IOptionsMonitor<RestorePointOptions> optionsMonitor,
        SyncHandlerFactory syncHandlerFactory,
        ISyncRestorePointService restorePointService,
        ISyncProcessingStorageService storageService,
        SyncPackFileService syncPackFileService,
        SyncPackService syncPackService)
        : base(logger, optionsMonitor, syncHandlerFactory, restorePointService, storageService, syncPackFileService, syncPackService)
    { }

    protected override List<SyncProcessingAction> InitializeActions()
    {
        // Each step gives an alias, progress text, icon and handler. Extract, Validate,
        // SaveResults and MakeFinalResults are inherited from the base strategy.
        var reportAction = new SyncProcessingAction
        {
            Alias = "Report",
            Steps = new List<SyncProcessingStep>
            {
                new SyncProcessingStep("Extract", "Extracting", "icon-box", Extract),
                new SyncProcessingStep("Validate", "Validating", "icon-plugin", Validate),
                new SyncProcessingStep("Report", "Generating Report", "icon-slideshow", Report),
                new SyncProcessingStep("ReportFiles", "Checking Files", "icon-slideshow", ReportFiles),
                new SyncProcessingStep("Reporting", "Reporting", "icon-slideshow", SaveResults),
                new SyncProcessingStep("Complete", "Completed", "icon-check", Complete),
            }
        };

        return new List<SyncProcessingAction> { reportAction };
    }
    /// <summary>
    /// Both report steps pass the request to the shared PerformSyncPackAction helper and differ
    /// only in which sync pack service method does the work.
    /// </summary>
    private async Task<Attempt<SyncProcessingStepResponse>> Report(SyncProcessingRequest request) =>
        await this.PerformSyncPackAction(request, _syncPackService.ReportChanges);

    private async Task<Attempt<SyncProcessingStepResponse>> ReportFiles(SyncProcessingRequest request) =>
        await this.PerformSyncPackAction(request, _syncPackService.ReportWebsiteFileChanges);

    // the step in the report, gets the results to decide if theres changes.
    protected async Task<Attempt<SyncProcessingStepResponse>> Complete(SyncProcessingRequest request)
    {
        // Totals the saved results: a total of 0 reports no changes, while a total of 3 sets
        // HasChanges to true.
        var total = await MakeFinalResults(request);

        // Marks the step complete and flags that a report was produced.
        return Attempt.Succeed(new SyncProcessingStepResponse(request, true)
        {
            Message = "Report ready",
            ProducedReport = true,
            HasChanges = total > 0
        });
    }
}
