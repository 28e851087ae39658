// Stand-in for the sync library's uSync.Core.Cache namespace (not available here): the entity
// cache the content checkers are given. Nothing reads from it yet.
using Umbraco.Cms.Core.Services;

namespace uSync.Core.Cache;

/// <summary>
///  Shared cache of entity lookups, one per site.
/// </summary>
public class SyncEntityCache
{
    protected readonly IEntityService entityService;

    public SyncEntityCache(IEntityService entityService)
    {
        this.entityService = entityService;
    }
}
