using Microsoft.AspNetCore.SignalR;

using Umbraco.Cms.Core.Events;

using uSync.Expansions.Core.Queue.Notifications;

namespace uSync.Expansions.Core.Queue.Hubs;

/// <summary>
///  Handle the Log entry saved event, sending the entry to the hub clients
/// </summary>
public class QueueJobSavedNotificationHandler
    : INotificationAsyncHandler<SyncLogEntrySavedNotification>
{
    private readonly IHubContext<SyncQueueHub>? _hubContext;

    /// <summary>
    /// Create an instance of the handler
    /// </summary>
    public QueueJobSavedNotificationHandler(IHubContext<SyncQueueHub>? hubContext)
    {
        _hubContext = hubContext;
    }

    /// <summary>
    /// Handle the event
    /// </summary>
    public async Task HandleAsync(SyncLogEntrySavedNotification notification, CancellationToken cancellationToken)
    {
        // With no hub context there are no clients to tell, so saving an entry still succeeds
        // without a push.
        if (_hubContext == null) return;
        // Every connected client gets the entry on "queue-refresh", whichever job it is watching.
        await _hubContext.Clients.All.SendAsync("queue-refresh", notification.QueuedJob, cancellationToken: cancellationToken);
    }
}
