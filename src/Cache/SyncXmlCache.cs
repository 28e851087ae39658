using System.Xml.Linq;

using Microsoft.Extensions.Configuration;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Extensions;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.SyncHandlers;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Cache;

/// <summary>
/// Caches exported item files as XML on disk, one folder per set and one file per item Guid.
/// </summary>
public class SyncXmlCache
{
    private readonly string _xmlCacheFolder;

    private readonly SyncHandlerService _syncHandlerService;
    private readonly string _defaultCacheName;
    private readonly bool _enabled;

    public SyncXmlCache(
        IConfiguration configuration,
        SyncHandlerService syncHandlerService,
        IHostingEnvironment hostingEnvironment)
    {
        _defaultCacheName = "publisher";
        // A per-set setting "uSync:Complete:Caching:publisher" overrides the global Enabled flag,
        // which defaults to false.
        var defaultEnabled = configuration.GetValue<bool>("uSync:Complete:Caching:Enabled", false);
        _enabled = configuration.GetValue<bool>($"uSync:Complete:Caching:{_defaultCacheName}", defaultEnabled);

        _syncHandlerService = syncHandlerService;

        // Absolute root; GetCacheFolder relies on this being a full path for its prefix check.
        _xmlCacheFolder = Path.GetFullPath(Path.Combine(
            hostingEnvironment.LocalTempPath,
            "uSync", "cache", "xml"));
    }

    public void CacheItems(IEnumerable<Udi> udis, SyncCacheOptions options)
    {
        if (!_enabled) return;

        // An empty or null list does nothing.
        if (udis is null || udis.Count() == 0) return;

        var cacheFolder = GetCacheFolder(options.SetName);
        // The handler is chosen from the first udi only, so all udis in one call are assumed to
        // share a handler.
        var handler = _syncHandlerService.GetHandlerConfigPair(udis.FirstOrDefault()
            , options.SetName
            , HandlerActions.Export);
        if (handler is null) return;

        // clone the settings, but enable guid names.
        var settings = handler.Settings.Clone();
        // Guid names make each file name match the key GetExport looks up.
        settings.GuidNames = true;

        foreach (var udi in udis)
        {
            handler?.Handler.Export(udi, cacheFolder, settings);
        }
    }

    public XElement? GetExport(string handlerSet, Udi udi)
    {
        if (!_enabled) return null;

        // Only Guid-based udis can be cached. Any other udi returns null.
        var key = GetCacheKey(udi);
        if (key == null) return null;

        var file = GetCacheFile(handlerSet, key);
        if (File.Exists(file))
            return XElement.Load(file);

        return null;
    }

    /// <summary>
    /// Clearing runs even when caching is disabled. Delete failures are swallowed.
    /// </summary>
    public void ClearCache(string setname)
    {
        var folder = GetCacheFolder(setname);
        if (Directory.Exists(folder))
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch
            {
                // empty, it really doesn't matter if it fails  - 
                // we might have no permissions, or the files might not exists -
                // either way - they are gone
            }
        }
    }

    public void ClearCache(string setname, Udi udi)
    {
        var key = GetCacheKey(udi);
        if (key == null) return;

        var file = GetCacheFile(setname, key);
        if (File.Exists(file))
        {
            try
            {
                File.Delete(file);
            }
            catch
            {
                // as with the above, it really doesn't matter if we can fail, 
                // if we can't do this - we have no rights or issues. 
            }
        }

    }

    private string? GetCacheKey(Udi udi)
    {
        if (udi is GuidUdi guidUdi)
            return guidUdi.Guid.ToString();

        return null;
    }

    /// <summary>
    /// Throws for set names that escape the XML cache root, such as ones containing "..". The
    /// folder is named after the lower-cased set, as the memory key is.
    /// </summary>
    private string GetCacheFolder(string setname)
    {
        var folder = Path.GetFullPath(Path.Combine(_xmlCacheFolder, setname.ToLowerInvariant()));

        var root = _xmlCacheFolder;
        if (!Path.EndsInDirectorySeparator(root))
            root += Path.DirectorySeparatorChar;

        if (!folder.StartsWith(root, StringComparison.Ordinal))
            throw new ArgumentException("Invalid set name", nameof(setname));

        return folder;
    }


    private string GetCacheFile(string setname, string key)
        => Path.Combine(GetCacheFolder(setname), key + ".config");
}
