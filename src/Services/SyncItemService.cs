/*
 * Expands requested sync items into the full set of items to sync, using an item manager chosen by
 * each item's entity type. Items whose manager throws NotSupportedException are dropped. The
 * combined result excludes root Udis and repeats.
 */
using System.Diagnostics;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;
using uSync.Expansions.Core.ItemManagers;

namespace uSync.Expansions.Core.Services;
public sealed class SyncItemService
{
    private readonly SyncItemManagerCollection _syncItemManagers;
    private readonly ILogger<SyncItemService> _logger;

    public SyncItemService(SyncItemManagerCollection syncItemManagers, ILogger<SyncItemService> logger)
    {
        _syncItemManagers = syncItemManagers;
        _logger = logger;
    }

    public IEnumerable<SyncItem> GetAllItems(IEnumerable<SyncItem> items)
    {
        var results = new List<SyncItem>();

        foreach (var item in items)
        {
            try
            {
                // GetItems runs before the flag change below, so item managers see the request's
                // original flags.
                results.AddRange(GetItems(item));
            }
            catch (NotSupportedException)
            {
                // Skipping also leaves this item's flags unchanged.
                continue;
            }

            item.Flags &= ~DependencyFlags.IgnoreConfiguredContent;
        }

        // Root Udis are dropped and duplicates removed by the Udi's string form, so overlapping
        // expansions yield each item once.
        return results
            .Where(x => !x.Udi.IsRoot)
            .SafeDistinctBy(x => $"{x.Udi}")
            .ToList();
    }

    private IEnumerable<SyncItem> GetItems(SyncItem? item)
    {
        if (item == null)
            return [];

        var stopWatch = Stopwatch.StartNew();
        try
        {

            // This exception is not caught by the NotSupportedException handler in GetAllItems, so
            // it reaches the caller.
            if (item.Udi == null)
                throw new NullReferenceException("No Udi value passed");

            _logger.LogDebug("Getting items for {name}", item.Name);

            var itemManager = _syncItemManagers.GetByEntityType(item.Udi!.EntityType);

            if(itemManager != null)
            {

                _logger.LogDebug("Calling Item Manager: {manager}", itemManager.GetType());
                return itemManager.GetItems(item).ToList();
            }

            // Entity types with no manager pass through as the single requested item.
            return item.AsEnumerableOfOne();

        }
        finally
        {
            stopWatch.Stop();
            _logger.LogDebug("Get Sync items completed [{time}ms]", stopWatch.ElapsedMilliseconds);
        }
    }
}
