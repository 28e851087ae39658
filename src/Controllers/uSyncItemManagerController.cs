/*
 * Exposes one back-office endpoint that resolves a tree item to its local entity by passing it to
 * the injected item manager collection, plus a reachability check. RequestOptions is a camel-cased
 * request shape holding entity types, a force flag and a client id.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using uSync.Core;
using uSync.Core.Sync;
using uSync.Expansions.Core.ItemManagers;
using uSync.Expansions.Core.Models;

namespace uSync.Expansions.Core.Controllers
{
    [PluginController("uSync")]
    public class uSyncItemManagerApiController : UmbracoAuthorizedJsonController
    {
        private readonly SyncItemManagerCollection _itemManagers;

        public uSyncItemManagerApiController(
            SyncItemManagerCollection itemManagers)
        {
            _itemManagers = itemManagers;
        }

        [HttpGet]
        public bool GetApi() => true;

        /// <summary>
        /// The lookup rules belong to the collection; this action only passes the posted tree item
        /// through.
        /// </summary>
        [HttpPost]
        public SyncLocalItem GetEntity(SyncTreeItem treeItem)
            => _itemManagers.GetEntity(treeItem);        
    }

    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class RequestOptions
    {
        public IEnumerable<string> EntityTypes { get; set; }

        public bool Force { get; set; }

        public string ClientId { get; set; }


    }
}
