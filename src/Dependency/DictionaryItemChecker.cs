/*
 * Reports a dictionary item as a single dependency of its own, with no related items.
 */
using Umbraco.Cms.Core.Models;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class DictionaryItemChecker : ISyncDependencyChecker<IDictionaryItem>
{
    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Unknown;

    /// <summary>
    /// This is an iterator, so nothing runs, not even the update notification, until the caller
    /// enumerates it. The caller's flags are ignored and the dependency always carries None.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(IDictionaryItem item, DependencyFlags flags)
    {
        if (item is null) yield break;
        uSyncDependency.FireUpdate(item.ItemKey);
        yield return item.CreateDependency(DependencyFlags.None);
    }
}
