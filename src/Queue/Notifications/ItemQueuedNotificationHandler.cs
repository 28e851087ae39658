/*
 * Reacts to an item being queued by handing its processing to the background task queue, so the
 * publisher of the notification does not wait for the job to run. Only the item's reference key is
 * passed on to the queue background service.
 */
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Infrastructure.HostedServices;

using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core.Queue.Notifications;

internal class ItemQueuedNotificationHandler : INotificationAsyncHandler<ItemQueuedNotification>
{
    private readonly ILogger<ItemQueuedNotificationHandler> _logger;
    private readonly IBackgroundTaskQueue _backgroundTaskQueue;
    private readonly ISyncQueueBackgroundService _queueBackgroundService;

    public ItemQueuedNotificationHandler(
        ILogger<ItemQueuedNotificationHandler> logger,
        IBackgroundTaskQueue backgroundTaskQueue,
        ISyncQueueBackgroundService queueBackgroundService)
    {
        _logger = logger;
        _backgroundTaskQueue = backgroundTaskQueue;
        _queueBackgroundService = queueBackgroundService;
    }

    public async Task HandleAsync(ItemQueuedNotification notification, CancellationToken cancellationToken)
    {
        _logger.LogTrace("Processing Queue Notification: {name} {action} {key}",
            notification.QueuedItem?.Name ?? "No item",
            notification.QueuedItem?.Action ?? "(No Action)",
            notification.QueuedItem?.ReferenceKey ?? Guid.Empty);

        // The trace is logged first, so even an empty notification leaves a record; nothing is
        // scheduled when there is no item.
        if (notification.QueuedItem == null) return;

        // The work runs later on the background queue with that queue's cancellation token, and
        // this handler returns at once.
        _backgroundTaskQueue.QueueBackgroundWorkItem(
            (s) => Task.Run(
                () => _queueBackgroundService.ProcessQueueItem(notification.QueuedItem.ReferenceKey), s));

        await Task.CompletedTask;
    }
}
