/*
 * Builds one "uSyncComplete" entry for the backoffice server variables while they are being
 * parsed, so client code can find the expansion services. The entry holds the site's instance
 * stamp and base URLs for several API controllers, each resolved through the link generator. It
 * also includes the SignalR queue hub route, the assembly's major.minor version and a fixed plugin
 * folder path. Every value is computed again each time the notification is handled.
 */
using Microsoft.AspNetCore.Routing;

using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Extensions;

using uSync.Expansions.Core.Queue.Hubs;
using uSync.Expansions.Core.Services;
using uSync.Expansions.Core.Cache;
using uSync.Expansions.Core.Queue.Controllers;
using uSync.Expansions.Core.Controllers;
using uSync.Expansions.Core.Migrations;
using uSync.Expansions.Core.Restore.Controllers;

namespace uSync.Expansions.Core.Notifications;

/// <summary>
///  Handler will add uSync variables to the server variables.
/// </summary>
public class uSyncExpansionsServerVariableHandler : INotificationHandler<ServerVariablesParsingNotification>
{
    private readonly ISyncInstanceService _syncInstanceService;
    private readonly LinkGenerator _linkGenerator;

    /// <summary>
    /// Supplies the route of the sync queue hub, which is passed on unchanged as "queueHubUrl".
    /// </summary>
    private readonly SyncQueueHubRoutes _queueHubRoutes;

    /// <summary>
    ///  Constructor for the server variable handler.
    /// </summary>
    /// <param name="linkGenerator"></param>
    /// <param name="queueHubRoutes"></param>
    /// <param name="syncInstanceService"></param>
    public uSyncExpansionsServerVariableHandler(LinkGenerator linkGenerator
        , SyncQueueHubRoutes queueHubRoutes, ISyncInstanceService syncInstanceService)
    {
        _linkGenerator = linkGenerator;
        _queueHubRoutes = queueHubRoutes;
        _syncInstanceService = syncInstanceService;
    }

    /// <inheritdoc/>
    public void Handle(ServerVariablesParsingNotification notification)
    {
        notification.ServerVariables.Add("uSyncComplete", new Dictionary<string, object>
        {
            { "siteId", _syncInstanceService.GetInstanceStamp() },
            { "expansionService", _linkGenerator.GetUmbracoApiServiceBaseUrl<uSyncExpansionApiController>(controller => controller.GetApi()) },
            { "cacheService", _linkGenerator.GetUmbracoApiServiceBaseUrl<uSyncCacheController>(controller => controller.GetApi()) },
            { "itemManager", _linkGenerator.GetUmbracoApiServiceBaseUrl<uSyncItemManagerApiController>(controller => controller.GetApi()) },
            { "queueService", _linkGenerator.GetUmbracoApiServiceBaseUrl<uSyncQueueApiController>(controller => controller.GetApi()) },
            { "queueHubUrl", _queueHubRoutes.GetSyncQueueHubRoute() },
            { "version", GetType().Assembly.GetName().Version!.ToString(2) },

            { "restoreService", _linkGenerator.GetUmbracoApiServiceBaseUrl<uSyncRestorePointApiController>(c => c.GetApi()) },
            { "restorePlugins", "/App_Plugins/uSyncRestore/" }
        });


    }
}
