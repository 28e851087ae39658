// Stand-in for Umbraco 13's Umbraco.Cms.Core.Migrations.IMigrationPlanExecutor (in the Infrastructure assembly, not served on NuGet):
// runs the steps of a plan that follow a given state.
using Umbraco.Cms.Infrastructure.Migrations;

namespace Umbraco.Cms.Core.Migrations;

public interface IMigrationPlanExecutor
{
    /// <summary>Runs every step after fromState; stops at the first step that fails.</summary>
    ExecutedMigrationPlan ExecutePlan(MigrationPlan plan, string fromState);
}
