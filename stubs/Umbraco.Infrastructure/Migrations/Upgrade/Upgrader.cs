// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.Upgrade.Upgrader (Infrastructure is not served on NuGet):
// runs a plan from the state stored for it in the key-value table.
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;

namespace Umbraco.Cms.Infrastructure.Migrations.Upgrade;

public class Upgrader
{
    /// <summary>Umbraco's key prefix for stored plan states.</summary>
    public const string StateValueKeyPrefix = "Umbraco.Core.Upgrader.State+";

    public Upgrader(MigrationPlan plan) => Plan = plan ?? throw new ArgumentNullException(nameof(plan));

    public MigrationPlan Plan { get; }

    public string Name => Plan.Name;

    /// <summary>The key-value key holding the state this plan has reached.</summary>
    public string StateValueKey => StateValueKeyPrefix + Name;

    /// <summary>
    /// Runs the steps after the stored state (the plan's initial state when none is stored); the executor
    /// stores each state it reaches.
    /// </summary>
    public ExecutedMigrationPlan Execute(IMigrationPlanExecutor migrationPlanExecutor, ICoreScopeProvider scopeProvider, IKeyValueService keyValueService)
    {
        string currentState;
        using (var scope = scopeProvider.CreateCoreScope())
        {
            currentState = keyValueService.GetValue(StateValueKey) ?? Plan.InitialState;
            scope.Complete();
        }

        return migrationPlanExecutor.ExecutePlan(Plan, currentState);
    }
}
