/*
 * Runs two actions in one session: first a new restore point is created, then a previously chosen
 * point is restored. The id of the point to restore is carried between the actions in the session
 * options. SaveRestoreId stores the incoming request id before the creation steps run.
 * SetRestoreId reads it back as the first restore step, so the inherited restore steps receive
 * that id rather than a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using uSync.Expansions.Core.Queue.Services;
using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Restore.Strategies;

/// <summary>
///  Create a restore point, and then restore a previous restore point.
/// </summary>
internal class SyncCreateThenRestoreStrategy : SyncRestoreRestoreStrategy, ISyncProcessingStrategy
{
    /// <summary>
    /// Hides the base Alias. Because the class lists ISyncProcessingStrategy again, the interface
    /// maps to this property, while a reference typed as SyncRestoreRestoreStrategy still returns
    /// the plain restore alias.
    /// </summary>
    public new string Alias => uSyncRestorePoints.Strategies.CreateAndRestore;

    public SyncCreateThenRestoreStrategy(
        ILogger<SyncRestoreRestoreStrategy> logger,
        IOptionsMonitor<RestorePointOptions> optionsMonitor,
        SyncHandlerFactory syncHandlerFactory,
        ISyncRestorePointService restorePointService,
        ISyncProcessingStorageService storageService,
        SyncPackFileService packFileService,
        SyncPackService syncPackService,
        ISyncLogEntryService syncLogEntryService)
        : base(logger, optionsMonitor, syncHandlerFactory, restorePointService, storageService, packFileService, syncPackService, syncLogEntryService)
        { }

    protected override List<SyncProcessingAction> InitializeActions()
    {
        // first step is each the same as create.
        var createSteps = CreationSteps()
            .Prepend(new SyncProcessingStep("Setup", "Saving restore id", "icon-brush-alt-2", SaveRestoreId))
            .ToList();

        // the rest of the steps are exactly the same as restore.
        var restoreSteps = RestoreSteps()
            .Prepend(new SyncProcessingStep("Retrieve", "Retrieving restore id", "icon-brush-alt-2", SetRestoreId))
            .ToList();

        // The Create action comes first in the list because its SaveRestoreId step puts the
        // RestoreId option in place that the Restore action's first step reads.
        return new List<SyncProcessingAction> {
            new SyncProcessingAction
            {
                Alias = "Create",
                Steps = createSteps
            },
            new SyncProcessingAction
            {
                Alias = "Restore",
                Steps = restoreSteps
            }
        };
    }

    /// <summary>
    /// Answers with a fresh Guid and records the incoming request id under RestoreId in the options
    /// that are handed on with the response. The step is marked complete straight away.
    /// </summary>
    private async Task<Attempt<SyncProcessingStepResponse>> SaveRestoreId(SyncProcessingRequest request)
    {
        // SAVE THE RESTORE ID
        var response = new SyncProcessingStepResponse(Guid.NewGuid())
        {
            StepComplete = true, // default to complete the save step - next one retrieves this step (presence of it means we can do the import)
            Options = request.Options,
        };
        response.Options[uSyncRestorePoints.Options.RestoreId] = request.Id;
        return await Task.FromResult(Attempt.Succeed(response));
    }

    private async Task<Attempt<SyncProcessingStepResponse>> SetRestoreId(SyncProcessingRequest request)
    {
        // Without a saved id there is no point to restore, so the step throws instead of carrying
        // on. Otherwise it answers with that id and hands the same options on.
        var restoreId = request.Options.ValueOrDefault(uSyncRestorePoints.Options.RestoreId, Guid.Empty);
        if (restoreId == Guid.Empty) throw new InvalidOperationException("Cannot find the id of the restore");

        return await Task.FromResult(Attempt.Succeed(new SyncProcessingStepResponse(restoreId)
        {
            StepComplete = true,
            Options = request.Options,
        }));
    }

}
