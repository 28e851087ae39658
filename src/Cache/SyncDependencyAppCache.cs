/*
 * Keeps cached objects in a concurrent in-memory dictionary and can persist them, one JSON file
 * per set, in a fixed folder. An Enabled flag starts on and is switched by ToggleCache. While it
 * is off, reads return null or empty, the factory overload just runs the factory, and clears,
 * loads and saves do nothing. LoadCache merges the set's file into memory when its stored version
 * matches CacheVersion and empties memory otherwise. SaveCache writes only entries whose values
 * are SyncCachedDependency. Both build the file name through GetCacheFile, which lower-cases the
 * set name and refuses paths outside the folder.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

using Umbraco.Cms.Core.Cache;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Cache;

public class SyncDependencyAppCache : IPersitingAppCache
{
    /// <summary>
    /// Starts enabled; Count ignores it, but the reads, clears, load and save check it first.
    /// </summary>
    public bool Enabled { get; private set; } = true;
    /// <summary>
    /// Taken only by LoadCache; SaveCache and the other members do not lock.
    /// </summary>
    private object _cacheLock = new object();

    private readonly string cacheFolder;

    /// <summary>
    /// Not readonly because a version mismatch in LoadCache swaps in a new empty dictionary.
    /// </summary>
    private ConcurrentDictionary<string, object> items
        = new ConcurrentDictionary<string, object>();

    /// <summary>
    ///  create cache for a dependency sync set.
    /// </summary>
    /// <param name="cacheFolder"></param>
    public SyncDependencyAppCache(string cacheFolder)
    {
        this.cacheFolder = cacheFolder;
    }

    /// <summary>
    ///  Number of items in the cache.
    /// </summary>
    public int Count => items.Count;

    public void Clear()
    {
        if (Enabled)
            items.Clear();
    }

    public void Clear(string key)
    {
        if (Enabled)
            items.TryRemove(key, out _);
    }

    public void ClearByKey(string keyStartsWith)
    {
        if (Enabled)
            items.RemoveAll(kvp => kvp.Key.InvariantStartsWith(keyStartsWith));
    }

    public void ClearByRegex(string regex)
    {
        if (Enabled)
        {
            var compiled = new Regex(regex, RegexOptions.Compiled);
            items.RemoveAll(kvp => compiled.IsMatch(kvp.Key));
        }
    }

    public void ClearOfType(string typeName)
    {
        if (Enabled)
            items.RemoveAll(kvp => kvp.Value != null && kvp.Value.GetType().ToString().InvariantEquals(typeName));
    }

    public void ClearOfType<T>()
    {
        if (Enabled)
        {
            var typeOfT = typeof(T);
            // Exact type match: values of a subclass of T stay in the cache.
            items.RemoveAll(kvp => kvp.Value != null && kvp.Value.GetType() == typeOfT);
        }
    }

    public void ClearOfType<T>(Func<string, T, bool> predicate)
    {
        if (Enabled)
        {
            var typeOfT = typeof(T);
            items.RemoveAll(kvp => kvp.Value != null && kvp.Value.GetType() == typeOfT && predicate(kvp.Key, (T)kvp.Value));
        }
    }

    /// <summary>
    /// Returns null both for a missing key and whenever the cache is disabled, so callers cannot
    /// tell the two apart.
    /// </summary>
    public object? Get(string key)
        => Enabled && items.TryGetValue(key, out var value) ? value : null;

    /// <summary>
    /// While enabled the factory runs only for a missing key, and may run more than once if threads
    /// race on the same key, as GetOrAdd allows; while disabled it runs on every call and its
    /// result is not kept.
    /// </summary>
    public object? Get(string key, Func<object?> factory)
        => Enabled ? items.GetOrAdd(key, _ => factory()) : factory();

    public IEnumerable<object> SearchByKey(string keyStartsWith)
    {
        if (!Enabled) return Enumerable.Empty<object>();
        
        var list = new List<object>();
        // Matches are copied into a list, so the caller gets a snapshot rather than a live view of
        // the dictionary.
        foreach( var (k, v) in items)
        {
            if (k.InvariantStartsWith(keyStartsWith))
                list.Add(v);
        }
        return list;
    }

    public IEnumerable<object> SearchByRegex(string regex)
    {
        if (!Enabled) return Enumerable.Empty<object>();

        var compiled = new Regex(regex, RegexOptions.Compiled);
        var list = new List<object>();
        foreach( var (k, v) in items )
        {
            if (compiled.IsMatch(k))
                list.Add(v);
        }
        return list;
    }

    public void LoadCache(SyncCacheOptions cacheOptions)
    {
        if (Enabled)
        {
            lock (_cacheLock)
            {
                var cacheFile = GetCacheFile(cacheOptions);

                if (File.Exists(cacheFile))
                {
                    var loadedCache = JsonConvert.DeserializeObject<SyncDependencyCache>(File.ReadAllText(cacheFile));
                    // A file whose version differs from CacheVersion empties everything in memory,
                    // not only its own entries; the file itself is left on disk.
                    if (loadedCache.version == SyncDependencyCache.CacheVersion)
                    {
                        foreach (var depItem in loadedCache.Items)
                        {
                            // Loaded entries overwrite in-memory ones with the same key; keys that
                            // exist only in memory are kept.
                            items[depItem.Key] = depItem.Value;
                        }
                    } 
                    else
                    {
                        // reset items, bad load. 
                        items = new ConcurrentDictionary<string, object>();
                    }
                    
                }
            }
        }
    }

    public void SaveCache(SyncCacheOptions cacheOptions)
    {
        if (Enabled)
        {
            var cacheFile = GetCacheFile(cacheOptions);

            var cacheToSave = new SyncDependencyCache
            {
                version = SyncDependencyCache.CacheVersion,
                LastWrite = DateTime.Now,
                Items = new ConcurrentDictionary<string, SyncCachedDependency>()
            };

            // Only SyncCachedDependency values are written; any other cached object is left out of
            // the file and does not come back on load.
            foreach (var depItem in items)
            {
                if (depItem.Value is SyncCachedDependency syncDep)
                {
                    cacheToSave.Items[depItem.Key] = syncDep;
                }                        
            }

            SaveCache(cacheFile, cacheToSave);
        }
    }

    /// <summary>
    /// Turning the cache off keeps existing entries, so they are visible again once it is turned
    /// back on.
    /// </summary>
    public bool ToggleCache(bool enabled)
    {
        this.Enabled = enabled;
        return enabled;
    }

    /// <summary>
    /// Rejects set names that resolve outside the cache folder, for example "../x", so a set name
    /// cannot write elsewhere. The file is named after the lower-cased set, as the memory key is.
    /// </summary>
    private string GetCacheFile(SyncCacheOptions options)
    {
        var file = Path.Combine(cacheFolder, options.SetName.ToLowerInvariant() + ".json");

        // An empty cacheFolder means the process's current directory.
        var root = Path.GetFullPath(string.IsNullOrEmpty(cacheFolder) ? "." : cacheFolder);
        // The trailing separator stops sibling folders passing: with root /tmp/cache, set name
        // ../cachex/a resolves to /tmp/cachex/a.json, which starts with /tmp/cache but not
        // /tmp/cache/.
        if (!Path.EndsInDirectorySeparator(root))
            root += Path.DirectorySeparatorChar;

        if (!Path.GetFullPath(file).StartsWith(root, StringComparison.Ordinal))
            throw new ArgumentException("Invalid set name", nameof(options));

        return file;
    }

    private void SaveCache(string file, SyncDependencyCache cache)
    {
        Directory.CreateDirectory(cacheFolder);
        var json = JsonConvert.SerializeObject(cache, Formatting.Indented);
        if (File.Exists(file))
            File.Delete(file);
        // Each save rewrites the whole file from the current snapshot; nothing from an earlier
        // file is merged in.
        File.WriteAllText(file, json);
    }

    public void ClearOfType(Type type)
    {
        if (Enabled)
            items.RemoveAll(kvp => kvp.Value != null && kvp.Value.GetType() == type);
    }
    
}

public class SyncDependencyCache
{
    public int version { get; set; }
    /// <summary>
    /// Static, so Json.NET does not write it; only the instance version property is stored, and
    /// LoadCache compares it against this value.
    /// </summary>
    public static int CacheVersion = 1;
    public DateTime LastWrite { get; set; }

    public ConcurrentDictionary<string, SyncCachedDependency> Items { get; set; }
}
