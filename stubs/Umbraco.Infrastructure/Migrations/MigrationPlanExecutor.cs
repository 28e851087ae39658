// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.MigrationPlanExecutor (Infrastructure is not served on NuGet):
// builds each step's migration through DI (the IMigrationContext as extra argument) and runs it in its own scope,
// storing the reached state through IKeyValueService in that same scope.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Core.Migrations;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Migrations.Upgrade;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Umbraco.Cms.Infrastructure.Migrations;

public class MigrationPlanExecutor : IMigrationPlanExecutor
{
    private readonly ICoreScopeProvider _scopeProvider;
    private readonly IScopeAccessor _scopeAccessor;
    private readonly IKeyValueService _keyValueService;
    private readonly IServiceProvider _serviceProvider;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<MigrationPlanExecutor> _logger;

    public MigrationPlanExecutor(
        ICoreScopeProvider scopeProvider,
        IScopeAccessor scopeAccessor,
        IKeyValueService keyValueService,
        IServiceProvider serviceProvider,
        ILoggerFactory loggerFactory)
    {
        _scopeProvider = scopeProvider;
        _scopeAccessor = scopeAccessor;
        _keyValueService = keyValueService;
        _serviceProvider = serviceProvider;
        _loggerFactory = loggerFactory;
        _logger = loggerFactory.CreateLogger<MigrationPlanExecutor>();
    }

    public ExecutedMigrationPlan ExecutePlan(MigrationPlan plan, string fromState)
    {
        var state = fromState ?? plan.InitialState;
        var transition = plan.GetTransition(state);

        while (transition != null)
        {
            _logger.LogInformation(
                "Migration plan {Plan}: running {Migration} ('{From}' to '{To}')",
                plan.Name, transition.MigrationType.Name, transition.SourceState, transition.TargetState);

            try
            {
                using var scope = _scopeProvider.CreateCoreScope();
                var database = _scopeAccessor.AmbientScope!.Database;
                var context = new MigrationContext(plan, database, _loggerFactory.CreateLogger<IMigrationContext>());
                var migration = (MigrationBase)ActivatorUtilities.CreateInstance(_serviceProvider, transition.MigrationType, context);
                migration.Run();

                _keyValueService.SetValue(Upgrader.StateValueKeyPrefix + plan.Name, transition.TargetState);
                scope.Complete();
            }
            catch (Exception ex)
            {
                // As in Umbraco, a failed step is logged and reported in the result, not thrown; its work is rolled back.
                _logger.LogError(ex, "Migration plan {Plan} failed at {Migration}", plan.Name, transition.MigrationType.Name);
                return new ExecutedMigrationPlan(plan, fromState ?? plan.InitialState, state, false, ex);
            }

            state = transition.TargetState;
            transition = plan.GetTransition(state);
        }

        return new ExecutedMigrationPlan(plan, fromState ?? plan.InitialState, state, true, null);
    }
}
