// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.MigrationPlan (Infrastructure is not served on NuGet):
// named states joined by migration steps, From(state).To<TMigration>(state).To<...>(...).
namespace Umbraco.Cms.Infrastructure.Migrations;

public class MigrationPlan
{
    private readonly Dictionary<string, Transition> _transitions = new(StringComparer.OrdinalIgnoreCase);
    private string? _lastState;

    public MigrationPlan(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A migration plan needs a name.", nameof(name));
        }

        Name = name;
    }

    public string Name { get; }

    /// <summary>The state a plan starts from when it has never run.</summary>
    public string InitialState => string.Empty;

    /// <summary>The state reached by following every step from the initial state.</summary>
    public string FinalState
    {
        get
        {
            var state = InitialState;
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { state };
            while (_transitions.TryGetValue(state, out var transition))
            {
                state = transition.TargetState;
                if (!seen.Add(state))
                {
                    throw new InvalidOperationException($"Migration plan {Name} loops at state '{state}'.");
                }
            }

            return state;
        }
    }

    /// <summary>Sets the state the next To step starts from.</summary>
    public MigrationPlan From(string? sourceState)
    {
        _lastState = sourceState ?? string.Empty;
        return this;
    }

    /// <summary>Adds a step from the current state to targetState, running TMigration.</summary>
    public MigrationPlan To<TMigration>(string targetState)
        where TMigration : MigrationBase
    {
        if (_lastState == null)
        {
            throw new InvalidOperationException("Call From before To.");
        }

        if (string.IsNullOrWhiteSpace(targetState))
        {
            throw new ArgumentException("A target state cannot be empty.", nameof(targetState));
        }

        if (_transitions.ContainsKey(_lastState))
        {
            throw new InvalidOperationException($"Migration plan {Name} already has a step from state '{_lastState}'.");
        }

        _transitions[_lastState] = new Transition(_lastState, targetState, typeof(TMigration));
        _lastState = targetState;
        return this;
    }

    /// <summary>The step leaving a state, or null at the end of the plan; throws for a state the plan does not know.</summary>
    internal Transition? GetTransition(string state)
    {
        if (_transitions.TryGetValue(state, out var transition))
        {
            return transition;
        }

        if (string.Equals(state, InitialState, StringComparison.OrdinalIgnoreCase)
            || _transitions.Values.Any(x => string.Equals(x.TargetState, state, StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }

        throw new InvalidOperationException($"Migration plan {Name} does not know the state '{state}'.");
    }

    internal record Transition(string SourceState, string TargetState, Type MigrationType);
}
