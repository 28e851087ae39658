using uSync.BackOffice;
using uSync.Core;

namespace uSync.Expansions.Core;

/// <summary>
///  Additional extensions to work with action lists.
/// </summary>
public static class uSyncActionExtensions
{
    /// <summary>
    /// A null action list counts as having no deletes and no errors.
    /// </summary>
    public static bool HasDeletes(this IEnumerable<uSyncAction>? actions)
        => actions?.Any(x => x.Change == ChangeType.Delete) == true;

    public static bool HasErrors(this IEnumerable<uSyncAction>? actions)
        => actions?.Any(x => !x.Success) == true;

    /// <summary>
    /// Null gives an empty sequence, so callers can enumerate without checking.
    /// </summary>
    public static IEnumerable<uSyncAction> SuccessfulActions(this IEnumerable<uSyncAction>? actions)
        => actions?.Where(x => x.Success) ?? Enumerable.Empty<uSyncAction>();


    /// <summary>
    ///  number of actions that make a change (null counts as none).
    /// </summary>
    public static int CountChanges(this IEnumerable<uSyncAction>? actions)
        => actions?.Count(x => x.Change > ChangeType.NoChange) ?? 0;

    public static IEnumerable<uSyncAction> OfChangeType(
        this IEnumerable<uSyncAction>? actions, ChangeType changeType)
        => actions?.Where(x => x.Change == changeType) ?? Enumerable.Empty<uSyncAction>();
}
