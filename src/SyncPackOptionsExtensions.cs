using uSync.Core.Dependency;
using uSync.Core.Sync;

namespace uSync.Expansions.Core;


/// <summary>
/// Extensions to make the pack options suite filtering
/// </summary>
public static class SyncPackOptionsExtensions
{
    public static DependencyFlags GetOptionFlags(this SyncPackOptions options)
    {
        // Null options add no flags.
        if (options == null) return DependencyFlags.None;

        var flags = DependencyFlags.None;

        if (options.IncludeContent)
        {
            // Including content brings in the descendants of each item.
            flags |= DependencyFlags.IncludeDescendants;
        }

        return flags;
    }

    /// <summary>
    /// add the expansion flags to a set of items
    /// </summary>
    public static IEnumerable<SyncItem> AddFlagsToItems(this SyncPackOptions options, IEnumerable<SyncItem> items)
    {
        var flags = GetOptionFlags(options);
        // With no flags to add, or null items, the input sequence comes back as it is.
        if (flags == DependencyFlags.None || items == null) return items;

        List<SyncItem> newItems = [.. items];
        // Flags are OR-ed in, so flags already on an item are kept.
        newItems.ForEach(x => x.Flags |= flags);

        return newItems;
    }

}
