using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Web.Common.Routing;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Queue.Hubs;

/// <summary>
///  Signalr hub for our queue feeds
/// </summary>
public class SyncQueueHubRoutes : IAreaRoutes
{
    private readonly IRuntimeState _runtimeState;
    private readonly string _umbracoPathSegment;

    /// <summary>
    /// Create an instance of the syncqueuehub
    /// </summary>
    public SyncQueueHubRoutes(
        IRuntimeState runtimeState,
        IHostingEnvironment hostingEnvironment,
        IOptions<GlobalSettings> globalOptions)
    {
        _runtimeState = runtimeState;
        // Worked out once at construction, so a change to the global settings only shows after a
        // restart.
        _umbracoPathSegment = GetUmbracoPathSegment(hostingEnvironment, globalOptions.Value);
    }

    /// <summary>
    ///  Create routes for the hub
    /// </summary>
    public void CreateRoutes(IEndpointRouteBuilder endpoints)
    {
        CreateEndpointRoutes(endpoints);
    }

    /// <summary>
    /// Create routes as Endpoints for the hub
    /// </summary>
    public IEndpointConventionBuilder? CreateEndpointRoutes(IEndpointRouteBuilder endpoints)
    {
        // The hub is mapped only when the runtime level is Run, so during install or upgrade no
        // route exists and null is returned.
        if (_runtimeState.Level == RuntimeLevel.Run)
        {
            // The route sits under the configured back-office area, for example
            // "/umbraco/backoffice/SyncQueueHub" when the area is "umbraco".
            return endpoints.MapHub<SyncQueueHub>(GetSyncQueueHubRoute());
        }

        return null;
    }

    /// <summary>
    /// Return the route for the hub
    /// </summary>
    public string GetSyncQueueHubRoute()
        => "/" + _umbracoPathSegment + "/backoffice/SyncQueueHub";

    private string GetUmbracoPathSegment(IHostingEnvironment hostingEnvironment, GlobalSettings globalSettings)
        => globalSettings.GetUmbracoMvcArea(hostingEnvironment);
}
