/*
 * Exposes back-office JSON endpoints under the uSync plugin area to query, fill, clear, toggle and
 * flush the cache through SyncCacheService, scoped by a set name. Cache requests carry an entity
 * type, a set and a list of Udis.
 */
using Microsoft.AspNetCore.Mvc;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using uSync.Core;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Web.Common.Attributes;
using Umbraco.Cms.Web.BackOffice.Controllers;

namespace uSync.Expansions.Core.Cache;

[PluginController("uSync")]
public class uSyncCacheController : UmbracoAuthorizedJsonController
{
    private readonly IEntityService entityService;
    private readonly SyncCacheService cacheService;

    public uSyncCacheController(
        IEntityService entityService,
        SyncCacheService cacheService)
    {
        this.entityService = entityService;
        this.cacheService = cacheService;
    }

    [HttpGet]
    public bool GetApi() => true;

    [HttpGet]
    public SyncCacheStatus GetCacheStatus([FromQuery] string set)
        => cacheService.GetStatus(set);

    [HttpGet]
    public IEnumerable<Udi> GetAllUdis([FromQuery] string type)
    {
        // avoid this for big sites!
        var itemType = uSyncObjectType.ToUmbracoObjectType(type);
        // Loads every entity of the type in one call, and reuses the incoming type string as the
        // Udi entity type.
        return entityService.GetAll(itemType).Select(x => Udi.Create(type, x.Key));
    }

    [HttpPost]
    public bool CacheItems(
        [FromQuery] string type,
        [FromQuery] string set,
        IList<Udi> udis)
            => CacheItemsRequest(new SyncCacheRebuildRequest
            {
                Type = type,
                Set = set,
                items = udis
            });

    [HttpPost]
    public bool CacheItemsRequest(SyncCacheRebuildRequest request)
    {
        // A null or empty list returns true without calling the service.
        if (request.items is null || request.items.Count() == 0)
            return true;


        cacheService.CacheItems(request.Type, request.items, new SyncCacheOptions
        {
            SetName = request.Set,
        });

        return true;
    }

    [HttpPost]
    public bool ClearCaches([FromQuery] string set)
    {
        cacheService.ClearCaches(new SyncCacheOptions
        {
            SetName = set
        });

        return true;
    }

    [HttpPost]
    public SyncCacheStatus ToggleCaches([FromQuery] bool enabled, [FromQuery] string set)
    {
        // The toggle is not tied to a set; the set is used only to pick which status to return.
        cacheService.ToggleCache(enabled);
        return cacheService.GetStatus(set);
    }


    /// <summary>
    ///  Tell the cache to flush out to disk
    /// </summary>
    [HttpPost]
    public bool Flush([FromQuery] string set)
    {
        cacheService.SaveCaches(new SyncCacheOptions { SetName = set });
        return true;
    }
    

    /// <summary>
    /// Json.NET reads and writes these properties in camel case: type, set and items.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SyncCacheRebuildRequest
    {
        public string? Type { get; set; }
        public string? Set { get; set; }
        public IEnumerable<Udi>? items { get; set; }
    }
}
