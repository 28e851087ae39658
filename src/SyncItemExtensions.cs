using uSync.Core.Sync;

namespace uSync.Expansions.Core;

public static class SyncItemExtensions
{
    /// <summary>
    ///  entity type of the first item in a list.
    /// </summary>
    public static string GetPrimaryEntityType(this IEnumerable<SyncItem>? items)
    {
        // Only the first item decides the type. A null list, an empty list or a missing Udi all
        // give "unknown".
        if (items == null) return "unknown";

        if (items.FirstOrDefault()?.Udi?.EntityType is string entity)
        {
            return entity;
        }

        return "unknown";
    }
}
