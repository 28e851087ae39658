/*
 * Keeps per-set caches of item dependencies and hands exports to an XML cache, refreshing both
 * when content or media trees change. Caches sit in a concurrent dictionary keyed by lower-cased
 * set name. The default "publisher" cache is made in the constructor, and GetDependencies adds
 * other sets on demand. Tree changes and entity lists become UDIs: removed items are cleared from
 * the dependency and XML caches, and refreshed items get their dependencies computed through the
 * export handler, then are optionally saved and exported. Saving goes on the background task queue
 * unless the caller is already in the background, and one static semaphore serialises every flush.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Services.Changes;
using Umbraco.Cms.Infrastructure.HostedServices;
using Umbraco.Extensions;

using uSync.BackOffice.SyncHandlers;
using uSync.Core.Dependency;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Cache;

public class SyncCacheService
{
    private readonly ILogger<SyncCacheService> _logger;
    private readonly SyncHandlerService _handlerService;
    private readonly IConfiguration _configuration;

    private readonly SyncXmlCache _xmlCache;

    private readonly IBackgroundTaskQueue _backgroundTaskQueue;

    private readonly string _cacheFolder;

    private readonly string _defaultCacheName;
    private readonly SyncCacheOptions _defaultCacheOptions;

    /// <summary>
    /// Static with a count of one, so flushes from every instance of this service run one at a
    /// time.
    /// </summary>
    private static readonly SemaphoreSlim s_savingSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Keys are always passed through GetCacheName first, so lookups ignore the case of the set
    /// name.
    /// </summary>
    private readonly ConcurrentDictionary<string, IPersitingAppCache> _caches = new ConcurrentDictionary<string, IPersitingAppCache>();

    public SyncCacheService(ILogger<SyncCacheService> logger,
        SyncHandlerService handlerService,
        IHostingEnvironment hostingEnvironment,
        IConfiguration configuration,
        SyncXmlCache xmlCache,
        IBackgroundTaskQueue backgroundTaskQueue)
    {
        _logger = logger;
        _configuration = configuration;
        _handlerService = handlerService;
        _xmlCache = xmlCache;

        _backgroundTaskQueue = backgroundTaskQueue;

        // Reload is set so that InitializeCache asks the persisted cache to reload on startup.
        _defaultCacheOptions = new SyncCacheOptions() { SetName = "publisher", Reload = true };

        // Defaults to "publisher" - but in theory caches should be named after there sets
        _defaultCacheName = GetCacheName("publisher");

        // set the cache folder to something safe.
        _cacheFolder = Path.GetFullPath(Path.Combine(hostingEnvironment.LocalTempPath, "uSync", "cache"));

        // The global switch defaults to true, and the per-set key (for example
        // "uSync:Complete:Caching:publisher") falls back to the global value when it is absent.
        bool cacheEnabled = configuration.GetValue("uSync:Complete:Caching:Enabled", true);
        bool cacheEnabledForSet = configuration.GetValue($"uSync:Complete:Caching:{_defaultCacheName}", cacheEnabled);

        // For the default, we reload on loading. 
        _caches[_defaultCacheName] = new SyncDependencyAppCache(_cacheFolder);

        // Toggling happens after the cache is registered because GetSetCache can only find caches
        // already in the dictionary.
        GetSetCache(_defaultCacheName)?.ToggleCache(cacheEnabledForSet);

    }

    /// <summary>
    ///  Loads the default cache.
    /// </summary>
    public void InitializeCache()
        => GetSetCache(_defaultCacheName)?.LoadCache(_defaultCacheOptions);

    /// <summary>
    ///  Turns on or off the cache
    /// </summary>
    /// <param name="enabled">true to turn the cache on, false to turn it off</param>
    public bool ToggleCache(bool enabled)
    {
        // Entries are cleared before the cache is switched off, so a later re-enable starts from
        // an empty cache. The method returns false when the default cache is missing.
        if (!enabled)
        {
            // when disabling - delete everything from the cache
            GetSetCache(_defaultCacheName)?.Clear();
        }

        return GetSetCache(_defaultCacheName)?.ToggleCache(enabled) ?? false;
    }

    /// <summary>
    /// An unknown set reports Enabled false and Count 0. Items is left unset here.
    /// </summary>
    public SyncCacheStatus GetStatus(string setName)
    {
        var cache = GetSetCache(setName);
        return new SyncCacheStatus()
        {
            Enabled = cache?.Enabled ?? false,
            Count = cache?.Count ?? 0
        };
    }

    /// <summary>
    /// A set with no registered cache counts as disabled, so the caching and clearing methods below
    /// do nothing for it until GetDependencies creates it through EnsureCache.
    /// </summary>
    private bool CacheEnabled(string setName)
        => GetSetCache(setName)?.Enabled ?? false;

    #region Caching

    /// <summary>
    ///  Save the cache (this will trigger a background task).
    /// </summary>
    public void SaveCaches() 
        => SaveCaches(new SyncCacheOptions() { SetName = _defaultCacheName });

    /// <summary>
    ///  Save a named cache.
    /// </summary>
    public void SaveCaches(SyncCacheOptions options)
    {
        // A caller already on a worker thread blocks on the save directly instead of queueing
        // another work item. The Background* methods set IsInBackground for this reason, so saves
        // triggered inside CacheItems run within the same queued item.
        if (!options.IsInBackground)
        {
            _backgroundTaskQueue.QueueBackgroundWorkItem(cancellationToken => Task.Run(() => SaveCacheInBackground(options), cancellationToken));
        }
        else
        {
            // already running in a thread. 
            SaveCacheInBackground(options).Wait();
        }
    }

    /// <summary>
    ///  Async task that saves the cache.
    /// </summary>
    /// <returns></returns>
    public async Task SaveCacheInBackground(SyncCacheOptions options)
    {
        // If the semaphore is not acquired within two minutes the save is skipped and only logged,
        // with no retry.
        if (await s_savingSemaphore.WaitAsync(TimeSpan.FromMinutes(2)))
        {
            _logger.LogDebug("Entering uSync cache flush");
            try
            {
                // Any exception from the lookup or the save is logged as a warning and not
                // rethrown, and the semaphore is still released in finally.
                if (GetSetCache(options.SetName).Enabled)
                {
                    var sw = Stopwatch.StartNew();
                    GetSetCache(options.SetName)?.SaveCache(options);
                    sw.Stop();
                    _logger.LogDebug("Flushed uSync cache {ms}", sw.ElapsedMilliseconds);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to flush uSync cache to disk.");
            }
            finally
            {
                _logger.LogDebug("Releasing cache flush semaphore.");
                s_savingSemaphore.Release();
            }
        }
        else
        {
            _logger.LogInformation("Timed out flushing uSync cache");
        }
    }

    private void EnsureCache(string setName)
    {
        var name = GetCacheName(setName);
        // GetOrAdd makes creation race-free: concurrent callers for the same set end up sharing
        // one cache instance.
        _caches.GetOrAdd(name, _ => new SyncDependencyAppCache(_cacheFolder));
    }

    private IPersitingAppCache GetSetCache(string setName)
    {
        return _caches.TryGetValue(GetCacheName(setName), out var cache) ? cache : null;
    }

    /// <summary>
    /// Lower-casing makes "Publisher" and "publisher" resolve to the same cache.
    /// </summary>
    private static string GetCacheName(string setName)
        => setName.ToLower();
    #endregion

    #region Dependencies

    public void BackgroundCacheTreeItems(IEnumerable<TreeChange<IMedia>> changes, SyncCacheOptions options)
    {
        // This mutates the caller's options object, so later saves that reuse it also run
        // synchronously.
        options.IsInBackground = true;
        _backgroundTaskQueue.QueueBackgroundWorkItem(cancellationToken => Task.Run(()
            => CacheTreeItems(changes, options), cancellationToken));
    }

    public void CacheTreeItems(IEnumerable<TreeChange<IMedia>> changes, SyncCacheOptions options)
    {
        // Only changes whose type is exactly Remove or exactly RefreshNode are handled, because
        // the comparisons use ==. A change carrying combined flags matches neither filter.
        // Removals are cleared before refreshed items are cached.
        if (!CacheEnabled(options.SetName)) return;

        // move / trash
        var removed = changes
            .Where(x => x.ChangeTypes == TreeChangeTypes.Remove)
            .Select(x => (IEntity)x.Item).ToList();

        if (removed.Count > 0)
        {
            ClearCaches(removed, options);
        }

        // create / save
        var changed = changes
            .Where(x => x.ChangeTypes == TreeChangeTypes.RefreshNode)
            .Select(x => x.Item.GetUdi()).ToList();

        if (changed.Count > 0)
        {
            CacheItems(changed, options);
        }
    }

    public void BackgroundCacheTreeItems(IEnumerable<TreeChange<IContent>> changes, SyncCacheOptions options)
    {
        // Like the media overload, this marks the options as background so that nested saves do
        // not queue a second work item.
        options.IsInBackground = true;
        _backgroundTaskQueue.QueueBackgroundWorkItem(cancellationToken => Task.Run(()
            => CacheTreeItems(changes, options), cancellationToken));
    }

    public void CacheTreeItems(IEnumerable<TreeChange<IContent>> changes, SyncCacheOptions options)
    {
        // Every exception in the content path is logged and not thrown, unlike the media overload,
        // which lets errors from removal propagate.
        try
        {
            if (!CacheEnabled(options.SetName)) return;

            // move / trash
            var removed = changes
                .Where(x => x.ChangeTypes == TreeChangeTypes.Remove)
                .Select(x => (IEntity)x.Item).ToList();

            if (removed.Count > 0)
            {
                ClearCaches(removed, options);
            }

            // create / save
            var changed = changes
                .Where(x => x.ChangeTypes == TreeChangeTypes.RefreshNode)
                .Select(x => x.Item.GetUdi()).ToList();

            if (changed.Count > 0)
            {
                CacheItems(changed, options);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to cache content tree changes");
        }
    }

    /// <summary>
    /// Every flag except IncludeChildDependencies. For example, a request that includes child
    /// dependencies will not be satisfied by an entry cached with these flags.
    /// </summary>
    private static readonly uSync.Core.Dependency.DependencyFlags eventFlags = DependencyFlags.IncludeAll & ~DependencyFlags.IncludeChildDependencies;

    /// <summary>
    ///  Gets dependencies, this will get them from the cache if present, if not
    ///  they will be loaded, and cached. 
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(ISyncHandler handler, Udi udi, uSync.Core.Dependency.DependencyFlags flags, SyncCacheOptions options)
    {
        // Unlike the other entry points, this creates the set's cache if needed, so the first call
        // for a new set registers it.
        EnsureCache(options.SetName);

        var key = udi.GetCacheKey();

        // when we are in reload mode, we will have cleared this UDI from the cache (so it wont be there).
        if (options.Reload)
        {
            // Reload drops the entry so the lookup below misses and the dependencies are
            // recomputed.
            GetSetCache(options.SetName)?.ClearByKey(key);
        }

        if (CacheEnabled(options.SetName))
        {
            var cache = GetSetCache(options.SetName);
            var item = cache.GetCacheItem<SyncCachedDependency>(key);

            // HasFlag needs the cached flags to contain every requested bit. The stored list is
            // then narrowed to dependencies sharing any requested bit, plus those with no flags at
            // all.
            if (item != null && item.CachedFlags.HasFlag(flags))
            {
                return item.Dependencies
                    .Where(x => x.Flags.HasFlagAny(flags) || x.Flags == DependencyFlags.None).ToList();
            }

            // A stale or too-narrow entry is removed first. Without this, the GetCacheItem factory
            // below would return the old entry instead of storing the recomputed one.
            cache.ClearByKey(key);

            var dependency = GetInternalDependency(handler, udi, flags);

            if (dependency.IsCachable())
            {
                // The factory result is stored under the key and returned, so later calls with the
                // same or narrower flags hit the cache.
                dependency = cache.GetCacheItem(key, () => dependency);
            }

            return dependency?.Dependencies ?? Enumerable.Empty<uSyncDependency>();
        }
        else
        {
            var dependency = GetInternalDependency(handler, udi, flags);
            return dependency?.Dependencies ?? Enumerable.Empty<uSyncDependency>();
        }
    }

    /// <summary>
    /// A root UDI queries the handler with id -1, a GuidUdi queries by Guid, and a StringUdi yields
    /// a single dependency built from the UDI. Any other UDI kind leaves Dependencies unset.
    /// CachedFlags records the requested flags for the HasFlag check on later hits.
    /// </summary>
    private static SyncCachedDependency GetInternalDependency(ISyncHandler handler, Udi udi, DependencyFlags flags)
    {
        var dependency = new SyncCachedDependency()
        {
            CachedFlags = flags
        };

        if (udi.IsRoot)
        {
            dependency.Dependencies = handler.GetDependencies(-1, flags).ToList();
        }
        else
        {
            if (udi is GuidUdi guidUdi)
            {
                dependency.Dependencies = handler.GetDependencies(guidUdi.Guid, flags).ToList();
            }
            else if (udi is StringUdi stringUdi)
            {
                dependency.Dependencies = new List<uSyncDependency>() { stringUdi.GetDependency() };
            }
        }

        return dependency;

    }

    #endregion

    #region Items

    public void BackgroundCacheItems(IEnumerable<IEntity> items, SyncCacheOptions options)
    {
        options.IsInBackground = true;
        _backgroundTaskQueue.QueueBackgroundWorkItem(cancellationToken => Task.Run(()
            => CacheItems(items, options), cancellationToken));
    }
    /// <summary>
    /// The items sequence is enumerated several times (Any, Select and Count). Any error is logged
    /// instead of thrown, and the elapsed time is logged either way.
    /// </summary>
    public void CacheItems(IEnumerable<IEntity> items, SyncCacheOptions options)
    {
        if (!CacheEnabled(options.SetName)) return;

        var sw = Stopwatch.StartNew();

        try
        {
            if (items.Any())
            {
                CacheItems(items.Select(x => x.GetUdi()), options);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error adding item to cache");
        }
        finally
        {
            sw.Stop();
            _logger.LogDebug("Cached Items {count} - {elapsed}ms", items?.Count() ?? 0, sw.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// The public entry point always uses eventFlags, so callers cannot request child dependencies
    /// here.
    /// </summary>
    public void CacheItems(string entityType, IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        if (!CacheEnabled(options.SetName)) return;
        CacheItems(entityType, udis, eventFlags, options);
    }

    private void CacheItems(IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        // The whole batch takes its entity type from the first UDI, so callers must pass a
        // non-empty list of a single entity type. The callers here check Any or Count first.
        CacheItems(udis.FirstOrDefault().EntityType, udis, eventFlags, options);
    }

    private void CacheItems(string entityType, IEnumerable<Udi> udis, DependencyFlags flags, SyncCacheOptions options)
    {
        // Dependencies are stored before saving, so the flush includes them. The XML export runs
        // last, whether or not a handler was found.
        CacheDependencies(entityType, udis, flags, options);

        if (options.Save)
        {
            SaveCaches(options);
        }

        CacheExport(udis, options);
    }

    /// <summary>
    ///  Load and caches the root dependency for each item.
    /// </summary>
    private void CacheDependencies(string entityType, IEnumerable<Udi> udis, DependencyFlags flags, SyncCacheOptions options)
    {
        // Returns with nothing cached when no export handler exists for this entity type and set.
        var handler = _handlerService.GetHandler(entityType, options.SetName, HandlerActions.Export);
        if (handler == null) return;

        if (udis != null && udis.Any())
        {
            foreach (var udi in udis)
            {
                GetDependencies(handler, udi, flags, options);
            }
        }
    }

    private void CacheExport(IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        _xmlCache.CacheItems(udis, options);
    }

    #endregion

    public XElement GetExport(string setName, Udi udi)
        => _xmlCache.GetExport(setName, udi);

    #region Clearing

    /// <summary>
    /// Clears both the set's dependency cache and its XML cache. A set with no dependency cache
    /// still has its XML cache cleared.
    /// </summary>
    public void ClearCaches(SyncCacheOptions options)
    {
        GetSetCache(options.SetName)?.Clear();
        _xmlCache.ClearCache(options.SetName);
    }

    public void ClearAll()
    {
        // Each key is the lower-cased cache name, which is also passed to the XML cache as the set
        // name.
        foreach (var key in _caches.Keys)
        {
            _caches[key].Clear();
            _xmlCache.ClearCache(key);
        }
    }

    /// <summary>
    /// Only the dependency entry is removed. The XML export for the UDI stays cached.
    /// </summary>
    public void ClearCache(Udi udi, SyncCacheOptions options)
    {
        ClearDependency(udi, options);
    }

    /// <summary>
    ///  Clears collection of caches
    /// </summary>
    /// <param name="items"></param>
    public void ClearCaches(IEnumerable<IEntity> items, SyncCacheOptions options)
    {
        // Disabled or unknown sets are skipped entirely, so their XML cache is not cleared here
        // either. Errors are logged, not thrown.
        if (!CacheEnabled(options.SetName)) return;

        var sw = Stopwatch.StartNew();

        try
        {
            if (items.Any())
            {
                ClearCaches(items.Select(x => x.GetUdi()), options);

                if (options.Save)
                {
                    SaveCaches(options);
                }

            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error removing item from cache");
        }
        finally
        {
            sw.Stop();
            _logger.LogDebug("Cached items cleared {count} - {elapsed}ms", items?.Count() ?? 0, sw.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Unlike the entity overload, there is no enabled check and no save: each UDI is removed from
    /// the dependency cache and then from the XML cache.
    /// </summary>
    public void ClearCaches(IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        ClearDependency(udis, options);
        ClearXmlCache(udis, options);
    }

    public void ClearDependency(Udi udi, SyncCacheOptions options)
    {
        GetSetCache(options.SetName)?.ClearByKey(udi.GetCacheKey());
    }

    private void ClearDependency(IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        foreach (var udi in udis)
        {
            ClearDependency(udi, options);
        }
    }

    private void ClearXmlCache(IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        foreach (var udi in udis)
        {
            ClearXmlCache(udi, options);
        }
    }

    private void ClearXmlCache(Udi udi, SyncCacheOptions options)
    {
        _xmlCache.ClearCache(options.SetName, udi);
    }

    #endregion
}


/// <summary>
/// Serialised with camel-case property names, so Enabled and Count appear as "enabled" and "count".
/// </summary>
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public class SyncCacheStatus
{
    public bool Enabled { get; set; }
    public int Count { get; set; }

    public List<string> Items { get; set; }
}
