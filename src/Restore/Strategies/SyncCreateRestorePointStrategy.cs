using System.Collections.Generic;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;

using uSync.BackOffice.SyncHandlers;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Processing.Strategy;
using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Restore.Strategies;

/// <summary>
///  Strategy for creating a restore point.
/// </summary>
/// <remarks>
///  does everything the normal SyncCreateStrategy does but with some different actions at the end
///  and also handles the session and setup steps for a restore point.
/// </remarks>
internal class SyncCreateRestorePointStrategy : SyncRestoreStrategyBase, ISyncProcessingStrategy
{

    /// <summary>
    /// Alias picks this strategy when a processing request names it.
    /// </summary>
    public string Alias => uSyncRestorePoints.Strategies.Create;

    public SyncCreateRestorePointStrategy(ILogger<SyncCreateRestorePointStrategy> logger,
        IOptionsMonitor<RestorePointOptions> optionsMonitor,
        SyncPackFileService packFileService,
        SyncPackService syncPackService,
        SyncHandlerFactory syncHandlerFactory,
        ISyncRestorePointService restorePointService,
        ISyncProcessingStorageService storageService)
        : base(logger, optionsMonitor, syncHandlerFactory, restorePointService, storageService, packFileService, syncPackService)
    {
        // Actions are built once in the constructor, after base setup, so the steps can use the
        // injected services.
        Actions = InitializeActions();
    }

    /// <summary>
    /// A single "Create" action using the shared creation steps from the base class.
    /// </summary>
    protected override List<SyncProcessingAction> InitializeActions()
        => [new SyncProcessingAction
                {
                    Alias = "Create",
                    Steps = CreationSteps()
                }];
}
