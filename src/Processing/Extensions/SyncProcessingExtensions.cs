using Newtonsoft.Json;

using System.Linq;

using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Strategy;
using uSync.Expansions.Core.Queue;
using uSync.Expansions.Core.Queue.Models;

namespace uSync.Expansions.Core.Processing.Extensions;

/// <summary>
///  extensions to the processing strategies so you can easily create run actions.
/// </summary>
public static class SyncProcessingExtensions
{
    /// <summary>
    ///  given a strategy, find the current action and then return the next on the list
    /// </summary>
    public static SyncProcessingAction FindNextAction(this ISyncProcessingStrategy strategy, string currentAction)
    {
        // An empty alias gives the first action, so the first call returns the second action.
        var current = strategy.GetAction(currentAction);

        if (current is null) return null;

        // Gives null for an unknown alias or the last action, meaning there is nothing left to
        // run.
        var nextIndex = strategy.Actions.IndexOf(current) + 1;
        if (nextIndex < strategy.Actions.Count)
            return strategy.Actions[nextIndex];

        return null;
    }


    /// <summary>
    ///  given a strategy & action, and a step see if there is some more steps to run
    /// </summary>
    public static SyncProcessingStep FindNextStep(this SyncProcessingAction action, string currentStep)
    {
        var current = action.GetStep(currentStep);

        if (current is null) return null;

        // Same rule as FindNextAction: null after the last step or for an unknown step.
        var nextIndex = action.Steps.IndexOf(current) + 1;
        if (nextIndex < action.Steps.Count)
            return action.Steps[nextIndex];

        return null;
    }

    /// <summary>
    ///  given a alias find the action. 
    /// </summary>
    public static SyncProcessingAction GetAction(this ISyncProcessingStrategy strategy, string alias)
    {
        // Aliases match without case; if none matches the result is null, not the first action.
        if (string.IsNullOrEmpty(alias) is false)
            return strategy.Actions.FirstOrDefault(x => x.Alias.Equals(alias, System.StringComparison.OrdinalIgnoreCase));

        return strategy.FirstAction();
    }

    /// <summary>
    ///  get the first action in the list ( when calling with out a step )
    /// </summary>
    public static SyncProcessingAction FirstAction(this ISyncProcessingStrategy strategy)
        => strategy.Actions.FirstOrDefault();

    /// <summary>
    ///  given a alias find the step in the action.
    /// </summary>
    public static SyncProcessingStep GetStep(this SyncProcessingAction action, string alias)
    {
        // An empty alias gives the first step, which is how a new action starts.
        if (string.IsNullOrEmpty(alias) is false)
            return action.Steps.FirstOrDefault(x => x.Alias.Equals(alias, System.StringComparison.OrdinalIgnoreCase));
        return action.FirstStep();
    }

    /// <summary>
    ///   get the first step in the list ( for new actions )
    /// </summary>
    public static SyncProcessingStep FirstStep(this SyncProcessingAction action)
        => action.Steps.FirstOrDefault();


    /// <summary>
    ///  convert a processing request into a queued item.
    /// </summary>
    public static QueuedItem ToQueuedItem(this SyncProcessingRequest request)
        => new()
        {
            Action = SyncProcessing.QueueAction,
            Data = JsonConvert.SerializeObject(request),
            ReferenceKey = request.Id,
            Name = request.Title ?? request.Action?.Alias ?? "Unknown",
            Priority = SyncProcessing.Priority,
            Interactive = true,
            User = request.User,
            Submitted = System.DateTime.Now,
            Scheduled = uSyncExpansions.Queue.ScheduledMinDate,
        };

}
