/*
 * Turns processing notifications into progress messages pushed over SignalR to the queue hub. Each
 * handler fills a ProgressMessage with the request id, a state, icon, event name, description and
 * two message lines, and sends it under the method name "p". Step starting and step completed both
 * report the Processing state with the action and step aliases; run completion reports Completed
 * along with the report and change flags; errors report Error with the error text. Where a step is
 * missing, fixed icons and placeholder descriptions are used instead.
 */
using Microsoft.AspNetCore.SignalR;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using System;
using System.Threading;
using System.Threading.Tasks;

using uSync.Expansions.Core.Queue.Hubs;

using Umbraco.Cms.Core.Events;

namespace uSync.Expansions.Core.Processing.Notifications;

internal class SyncProcessingNotificationHandler
    : INotificationAsyncHandler<SyncProcessingStepStartingNotification>,
        INotificationAsyncHandler<SyncProcessingStepCompletedNotification>,
        INotificationAsyncHandler<SyncProcessingCompletedNotification>,
        INotificationAsyncHandler<SyncProcessingErrorNotification>
{
    private readonly IHubContext<SyncQueueHub> _hubContext;

    public SyncProcessingNotificationHandler(IHubContext<SyncQueueHub> hubContext)
    {
        _hubContext = hubContext;
    }

    public async Task HandleAsync(SyncProcessingStepStartingNotification notification, CancellationToken cancellationToken)
    {
        // Clients.All sends to every client connected to the hub, not only the one that started
        // the request.
        await _hubContext.Clients.All
            .SendAsync("p", new ProgressMessage()
            {
                State = ProgressState.Processing,
                RequestId = notification.RequestId,
                Icon = notification.Step?.Icon ?? "icon-infinity",
                Event = "Starting",
                Description = notification.Step?.Description ?? "..",
                Messages = [$"{notification.Action.Alias} - {notification.Step.Alias}", notification.Message ?? ""]
            }, cancellationToken);
    }


    /// <summary>
    /// Sent when a run finishes; only this message sets HasReport and HasChanges, which stay false
    /// in the other three.
    /// </summary>
    public async Task HandleAsync(SyncProcessingCompletedNotification notification, CancellationToken cancellationToken)
    {
        await _hubContext.Clients.All
            .SendAsync("p", new ProgressMessage()
            {
                State = ProgressState.Completed,
                RequestId = notification.RequestId,
                Icon = "icon-check",
                Event = "Completed",
                Description = notification.Step?.Description ?? "...",
                Messages = ["Completed", notification.Message ?? ""],
                HasReport = notification.HasReport,
                HasChanges = notification.HasChanges,
            }, cancellationToken);
    }


    /// <summary>
    /// Same fields as the starting message, told apart only by the Event text "Step Completed".
    /// </summary>
    public async Task HandleAsync(SyncProcessingStepCompletedNotification notification, CancellationToken cancellationToken)
    {
        await _hubContext.Clients.All
            .SendAsync("p", new ProgressMessage()
            {
                State = ProgressState.Processing,
                RequestId = notification.RequestId,
                Icon = notification.Step?.Icon ?? "icon-infinity",
                Event = "Step Completed",
                Description = notification.Step?.Description ?? "....",
                Messages = [$"{notification.Action.Alias} - {notification.Step.Alias}", notification.Message ?? ""]
            }, cancellationToken);
    }

    /// <summary>
    /// The icon and description are fixed, so the only detail is the second message line taken from
    /// ErrorMessage.
    /// </summary>
    public async Task HandleAsync(SyncProcessingErrorNotification notification, CancellationToken cancellationToken)
    {
        await _hubContext.Clients.All
            .SendAsync("p", new ProgressMessage()
            {
                State = ProgressState.Error,
                RequestId = notification.RequestId,
                Icon = "icon-alert-alt",
                Description = "Something went wrong.",
                Event = "Error",
                Messages = ["Error", notification.ErrorMessage]
            }, cancellationToken);
    }
}

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class ProgressMessage
{
    public Guid RequestId { get; set; }

    /// <summary>
    /// Written as the enum's name, such as "Processing", rather than its number when
    /// Newtonsoft.Json serialises the message.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ProgressState State { get; set; }
    public string Icon { get; set; }
    public string Event { get; set; }
    public string Description { get; set; }
    public string[] Messages { get; set; }

    public bool HasReport { get; set; }
    public bool HasChanges { get; set; }
}
