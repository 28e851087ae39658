using Umbraco.Cms.Core.Cache;

namespace uSync.Expansions.Core.Cache;

/// <summary>
///  cache that we can save to disk
/// </summary>
public interface IPersitingAppCache : IAppCache
{
    bool Enabled { get; }
    int Count { get; }
    bool ToggleCache(bool enabled);

    void LoadCache(SyncCacheOptions cacheOptions);
    void SaveCache(SyncCacheOptions cacheOptions);
}
