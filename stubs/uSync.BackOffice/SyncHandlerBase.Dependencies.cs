// Stand-in for the sync library's handler base (not available here): dependency lookup, kept in
// its own part of the class. The item is loaded through the site's services and every dependency
// checker found for the handler's item type is asked, in the order they were found.
using uSync.Core.Dependency;

namespace uSync.BackOffice.SyncHandlers;

public abstract partial class SyncHandlerBase<TObject, TService>
{
    /// <summary>
    ///  The item's own entry and its dependencies (nothing when the item is not found).
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(Guid key, DependencyFlags flags)
        => GetItemForDependencies(key) is { } item ? GetDependencies(item, flags) : [];

    /// <summary>
    ///  As by key; -1 is the whole tree: every item of the handler's type.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(int id, DependencyFlags flags)
    {
        if (id != Umbraco.Cms.Core.Constants.System.Root)
            return GetItemForDependencies(id) is { } item ? GetDependencies(item, flags) : [];

        return DependencyLookup.GetAll<TObject>()
            .SelectMany(x => GetDependencies(x, flags))
            .DistinctBy(x => $"{x.Udi}")
            .ToList();
    }

    protected virtual TObject? GetItemForDependencies(Guid key) => DependencyLookup.GetItem<TObject>(key);

    protected virtual TObject? GetItemForDependencies(int id) => DependencyLookup.GetItem<TObject>(id);

    /// <summary>
    ///  What every checker for the type gives, each udi once (the first entry wins).
    /// </summary>
    protected virtual IEnumerable<uSyncDependency> GetDependencies(TObject item, DependencyFlags flags)
        => DependencyLookup.GetCheckers<TObject>()
            .SelectMany(x => x.GetDependencies(item, flags))
            .Where(x => x.Udi is not null)
            .DistinctBy(x => $"{x.Udi}")
            .ToList();

    private SyncDependencyLookup DependencyLookup
        => (itemFactory as SyncDependencyItemFactory)?.Dependencies
            ?? throw new NotSupportedException("The handler's item factory gives no dependency lookup.");
}
