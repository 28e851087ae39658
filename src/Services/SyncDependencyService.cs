/*
 * Works out the dependency list for a sync pack. It loads the dependencies already stored for the
 * pack folder, then walks the requested items, one page at a time when a page size is set. Each
 * item's handler is asked for its dependencies through the cache service, and the merged list is
 * saved back, deduplicated by Udi. One list of Udis already seen is shared and mutated across the
 * whole walk, so each dependency is added once and recursion stops at anything already recorded.
 * Progress goes through the request's update callback, and caches are saved at the end of each
 * call.
 */
using System.Diagnostics;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Extensions;

using uSync.BackOffice.SyncHandlers;
using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;
using uSync.Expansions.Core.Cache;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Physical;

namespace uSync.Expansions.Core.Services;
public sealed class SyncDependencyService
{
    private readonly ILogger<SyncDependencyService> _logger;
    private readonly SyncHandlerService _handlerService;
    private readonly SyncPackFileService _packFileService;
    private readonly SyncCacheService _cacheService;

    public SyncDependencyService(
        ILogger<SyncDependencyService> logger,
        SyncPackFileService packFileService,
        SyncHandlerService handlerService,
        SyncCacheService cacheService)
    {
        _logger = logger;
        _packFileService = packFileService;
        _handlerService = handlerService;
        _cacheService = cacheService;
    }

    public SyncPackResponse GetDependencies(SyncPackRequest request)
    {
        var results = new List<uSyncDependency>();
        // Dependencies from earlier pages are read back so that a paged run builds one combined
        // list across calls.
        var dependencies = _packFileService.LoadDependencies(request.Folder).ToList();
        // Seeded with the stored Udis and then grown by GetItemDependency and
        // GetChildDependencies, so anything found on an earlier page or for an earlier item is
        // skipped.
        var existing = dependencies.Select(x => x.Udi).ToList();

        var items = request.Items.ToList();
        if (request.PageSize > 0)
            items = request.Items.GetPage(request.PageNumber, request.PageSize).ToList();

        // Counts all requested items, not just this page, so progress and completion are measured
        // against the whole request.
        var itemCount = request.Items.Count();
        // Example: page 2 with page size 10 gives offset 20, so the first item on this page is
        // reported as 20 of the total.
        var pageOffset = request.PageSize * request.PageNumber;


        for (var i = 0; i < items.Count; i++)
        {
            request.Callbacks?.Update.Invoke($"Calculating {items[i].Name}", pageOffset + i, itemCount);
            results.AddRange(GetItemDependency(items[i], request.HandlerSet, existing));
        }

        // Example with 25 items and page size 10: page 1 gives 10 + 10 = 20 < 25, not complete;
        // page 2 gives 20 + 10 = 30 >= 25, complete.
        var isPagingComplete = IsPagingComplete(request.PageNumber, request.PageSize, itemCount);

        dependencies.AddRange(results);
        // The stored and new lists can overlap, so duplicates are removed by the Udi's string form
        // before saving.
        _packFileService.SaveDependencies(request.Folder, dependencies.SafeDistinctBy(x => $"{x.Udi}"));

        _cacheService.SaveCaches();

        return SyncPackResponseHelper.Succeed(itemCount, isPagingComplete);
    }

    private IEnumerable<uSyncDependency> GetItemDependency(
        SyncItem? item,
        string handlerSet,
        IList<Umbraco.Cms.Core.Udi> existing)
    {
        var stopWatch = Stopwatch.StartNew();
        try
        {
            if (item is null || item.Udi == null)
                return [];

            var flags = item.Flags;
            // Root Udis get IncludeRoot; GetChildDependencies then skips adding IncludeAnyChild
            // for media, because this flag is set.
            if (item.Udi.IsRoot)
                flags = flags.Add(DependencyFlags.IncludeRoot);

            // remove ignore content flag.
            flags = flags.Remove(DependencyFlags.IgnoreConfiguredContent);

            var handler = _handlerService.GetHandler(item, handlerSet, HandlerActions.Report);
            if (handler is null)
                return [];

            var newItems = new List<uSyncDependency>();

            // Each new dependency is recorded in existing before recursing, which stops repeats;
            // the item's own Udi is not recursed into, as its handler has just reported its
            // dependencies.
            foreach (var dependancy in GetHandlerDependencies(handler, handlerSet, item.Udi, flags).ToList())
            {
                if (!existing.Contains(dependancy.Udi))
                {
                    existing.Add(dependancy.Udi);
                    newItems.Add(dependancy);

                    if (dependancy.Udi != item.Udi)
                        newItems.AddRange(GetChildDependencies(dependancy.Udi, handlerSet, flags, existing));
                }
            }

            // Recursion can return overlapping entries, so results are deduplicated by Udi and
            // then sorted by Order, then Level.
            return newItems
                .SafeDistinctBy(x => $"{x.Udi}")
                .OrderBy(x => x.Order).ThenBy(x => x.Level);

        }
        finally
        {
            // Runs on every exit path, including the early empty returns, so a null item is logged
            // as (Blank) with flags 0.
            _logger.LogDebug("[{time}ms] GetItemDependency: {item} {flags}", stopWatch.ElapsedMilliseconds, item?.Name ?? "(Blank)", item?.Flags ?? 0);
        }
    }

    // for a single item, get dependencies.
    private IEnumerable<uSyncDependency> GetChildDependencies(
        Umbraco.Cms.Core.Udi udi,
        string handlerSet,
        DependencyFlags flags,
        IList<Umbraco.Cms.Core.Udi> existing)
    {
        flags = flags.Remove(DependencyFlags.IgnoreConfiguredContent);

        // Media reached from a request without IncludeRoot is walked with IncludeAnyChild added,
        // and the added flag carries into deeper recursion.
        if (!flags.Contains(DependencyFlags.IncludeRoot) && udi.EntityType.InvariantEquals("media"))
        {
            // alway grab all media.
            flags = flags.Add(DependencyFlags.IncludeAnyChild);
        }

        // Only Guid-based Udis are followed; any other Udi type yields no child dependencies.
        if (udi is GuidUdi guidUdi)
        {
            var handler = _handlerService.GetHandler(udi, handlerSet, HandlerActions.Report);
            if (handler is null)
                return [];

            if (RequiresDependencyCheck(udi, flags, existing))
            {
                var items = new List<uSyncDependency>();

                // The filter drops null Udis and ones already seen; since each is added to
                // existing before its own recursion, the walk ends once no new Udis turn up.
                foreach (var dependancy in GetHandlerDependencies(handler, handlerSet, udi, flags)
                        .Where(x => x.Udi != null && !existing.Contains(x.Udi)))
                {
                    existing.Add(dependancy.Udi);
                    items.Add(dependancy);
                    items.AddRange(GetChildDependencies(dependancy.Udi, handlerSet, flags, existing));
                }

                return items;
            }
        }

        return [];
    }

    /// <summary>
    /// Decides whether an Udi should be expanded. Both callers add the Udi to existing before
    /// recursing, so for media and document the flags decide: expansion needs children, ancestors
    /// or root, plus separate ancestors for documents. Any other entity type is always expanded.
    /// </summary>
    private static bool RequiresDependencyCheck(Umbraco.Cms.Core.Udi udi, DependencyFlags flags, IList<Umbraco.Cms.Core.Udi> existing)
    {
        if (existing.Contains(udi))
        {
            switch (udi.EntityType)
            {
                case "media":
                    if (!flags.HasFlagAny(DependencyFlags.IncludeAnyChild |
                        DependencyFlags.IncludeAncestors | DependencyFlags.IncludeRoot))
                        return false;
                    break;
                case "document":
                    if (!flags.HasFlagAny(DependencyFlags.IncludeAnyChild |
                        DependencyFlags.IncludeAncestors |
                        DependencyFlags.IncludeRoot |
                        DependencyFlags.SeperateAncestors))
                        return false;
                    break;
            }
        }

        return true;
    }

    private IEnumerable<uSyncDependency> GetHandlerDependencies(ISyncHandler handler, string handlerSet, Umbraco.Cms.Core.Udi udi, DependencyFlags flags)
    {
        var stopWatch = Stopwatch.StartNew();
        try
        {
            // Lookups go through the cache service rather than the handler directly, with the
            // handler set name carried in the cache options.
            return _cacheService.GetDependencies(handler, udi, flags, new SyncCacheOptions { SetName = handlerSet });
        }
        finally
        {
            // Stopped in finally so the logged time covers the cache lookup even when it throws.
            stopWatch.Stop();
            _logger.LogDebug("[{time}ms] GetHandlerDependencies {udi} {handler}",
                stopWatch.ElapsedMilliseconds, udi, handler?.Alias ?? "No handler");
        }
    }

    /// <summary>
    /// A page size of zero or less means the whole list was handled in one call, so paging counts
    /// as complete.
    /// </summary>
    private static bool IsPagingComplete(int page, int pageSize, int total)
        => pageSize <= 0 || ((page * pageSize) + pageSize >= total);
}
