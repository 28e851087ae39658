// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.ExecutedMigrationPlan (Infrastructure is not served on NuGet):
// how far a plan got when executed.
namespace Umbraco.Cms.Infrastructure.Migrations;

public class ExecutedMigrationPlan
{
    public ExecutedMigrationPlan(MigrationPlan plan, string initialState, string finalState, bool successful, Exception? exception)
    {
        Plan = plan;
        InitialState = initialState;
        FinalState = finalState;
        Successful = successful;
        Exception = exception;
    }

    public MigrationPlan Plan { get; }

    public string InitialState { get; }

    /// <summary>The last state reached (and stored).</summary>
    public string FinalState { get; }

    public bool Successful { get; }

    /// <summary>Why a step failed, when one did.</summary>
    public Exception? Exception { get; }
}
