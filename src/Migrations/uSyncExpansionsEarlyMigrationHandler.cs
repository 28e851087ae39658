/*
 * This handler mirrors the core migration handler but only runs the plans whose IsEarly flag is
 * set, such as the options table plan. On application start at the Run level, each early plan's
 * stored state is read from the key-value service. The plan's upgrader runs when that state is
 * null or differs from the plan's FinalState. It uses the same migration collection as the core
 * handler, so a plan is handled by exactly one of the two handlers, chosen by its IsEarly value.
 */
using System.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations.Upgrade;

namespace uSync.Expansions.Core.Migrations;

/// <summary>
///  Migration Handler runs all of the early migrations registered in uSync.Complete>
/// </summary>
public class uSyncExpansionsEarlyMigrationHandler : INotificationHandler<UmbracoApplicationStartingNotification>
{
    private readonly ICoreScopeProvider _scopeProvider;
    private readonly IKeyValueService _keyValueService;
    private readonly IRuntimeState _runtimeState;
    private readonly IMigrationPlanExecutor _migrationPlanExecutor;
    private readonly ILogger<uSyncExpansionsCoreMigrationHandler> _logger;
    private readonly uSyncMigrationCollection _migrationPlans;

    /// <summary>
    ///  Constructor
    /// </summary>
    public uSyncExpansionsEarlyMigrationHandler(
        ICoreScopeProvider scopeProvider,
        IMigrationPlanExecutor migrationPlanExecutor,
        IKeyValueService keyValueService,
        IRuntimeState runtimeState,
        uSyncMigrationCollection uSyncMigrations,
        ILogger<uSyncExpansionsCoreMigrationHandler> logger)

    {
        _scopeProvider = scopeProvider;
        _migrationPlanExecutor = migrationPlanExecutor;
        _keyValueService = keyValueService;
        _runtimeState = runtimeState;
        _migrationPlans = uSyncMigrations;
        _logger = logger;
    }

    /// <inheritdoc />
    public void Handle(UmbracoApplicationStartingNotification notification)
    {
        // Outside the Run level no early plan is checked, so an unfinished plan is checked again
        // on a later start.
        if (_runtimeState.Level == RuntimeLevel.Run)
        {
            _logger.LogDebug("Running Early uSync.Complete migrations");

            // Only flagged plans run here; every other plan in the collection is left to the core
            // handler.
            foreach (var migrationPlan in _migrationPlans.Where(x => x.IsEarly))
            {
                _logger.LogDebug("Checking " + migrationPlan.Name);
                var upgrader = new Upgrader(migrationPlan);
                var currentState = _keyValueService.GetValue(upgrader.StateValueKey);
                // A missing state means the plan was never applied; any other mismatch means some
                // steps are still outstanding.
                if (currentState == null || currentState != migrationPlan.FinalState)
                {
                    // Executing applies the pending steps within scopes from the scope provider
                    // and stores the reached state, so the next start finds FinalState and skips
                    // the plan.
                    upgrader.Execute(_migrationPlanExecutor, _scopeProvider, _keyValueService);
                }
            }
        }
    }
}
