// Stand-in for the sync library's handler base (not available here): dependency lookup, kept in
// its own part of the class.
using uSync.Core.Dependency;

namespace uSync.BackOffice.SyncHandlers;

public abstract partial class SyncHandlerBase<TObject, TService>
{
    public IEnumerable<uSyncDependency> GetDependencies(Guid key, DependencyFlags flags)
        => throw new NotSupportedException("Dependency lookup is not done by this stand-in yet.");

    public IEnumerable<uSyncDependency> GetDependencies(int id, DependencyFlags flags)
        => throw new NotSupportedException("Dependency lookup is not done by this stand-in yet.");
}
