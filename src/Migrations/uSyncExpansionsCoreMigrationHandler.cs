/*
 * At application start, once Umbraco reports the Run level, this handler runs every registered
 * uSync migration plan that is not flagged as early. For each plan it reads the plan's stored
 * state from the key-value service. It then executes the plan's upgrader only when that state is
 * missing or differs from the plan's final state. Plans that are already up to date are left
 * untouched.
 */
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
///  Migration Handler runs all of the uSync.Complete related migrations.
/// </summary>
public class uSyncExpansionsCoreMigrationHandler : INotificationHandler<UmbracoApplicationStartingNotification>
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
    public uSyncExpansionsCoreMigrationHandler(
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
        // At any other runtime level, such as install or upgrade, the handler does nothing and
        // leaves every stored state as it was.
        if (_runtimeState.Level == RuntimeLevel.Run)
        {
            _logger.LogDebug("Running uSync.Complete migrations");

            // Plans with IsEarly set are skipped here because the early handler runs them; the
            // remaining plans run in the collection's order.
            foreach (var migrationPlan in _migrationPlans.Where(x=>!x.IsEarly))
            {
                _logger.LogDebug("Checking " + migrationPlan.Name);
                var upgrader = new Upgrader(migrationPlan);
                // The stored value is the last applied step's state key, so null means the plan
                // has never run.
                var currentState = _keyValueService.GetValue(upgrader.StateValueKey);
                // Example: a site that stored only the first step's key does not match FinalState,
                // so the upgrader runs the remaining steps.
                if (currentState == null || currentState != migrationPlan.FinalState)
                {
                    // Execute applies the steps from the stored state up to the final state and
                    // records the new state in the key-value service.
                    upgrader.Execute(_migrationPlanExecutor, _scopeProvider, _keyValueService);
                }
            }
        }
    }
}
