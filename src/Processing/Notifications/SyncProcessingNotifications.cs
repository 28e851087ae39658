/*
 * Defines the notifications raised around processing. Step starting and step completed share a
 * base holding the request id, action, step, message and page, while run completion and error
 * carry their own fields. All four implement INotification so Umbraco notification handlers, such
 * as the SignalR progress handler, receive them.
 */
using System;

using Umbraco.Cms.Core.Notifications;

using uSync.Expansions.Core.Processing.Models;

namespace uSync.Expansions.Core.Processing.Notifications;

public class SyncProcessingStepNotificationBase(
    Guid requestId,
    SyncProcessingAction action,
    SyncProcessingStep step,
    string message,
    int page)
{
    public Guid RequestId => requestId;
    public SyncProcessingAction Action => action;
    public SyncProcessingStep Step => step;
    /// <summary>
    /// Message alone is settable; the other base values are fixed when the notification is built.
    /// </summary>
    public string Message { get; set; } = message;
    /// <summary>
    /// Page is carried, but the progress handler does not copy it into its messages.
    /// </summary>
    public int Page => page;
}

public class SyncProcessingStepStartingNotification(
    Guid requestId,
    SyncProcessingAction action,
    SyncProcessingStep step,
    string message,
    int page): SyncProcessingStepNotificationBase(requestId, action, step, message, page), INotification
{ };

public class SyncProcessingStepCompletedNotification(
    Guid requestId,
    SyncProcessingAction action,
    SyncProcessingStep step,
    string message,
    int page) : SyncProcessingStepNotificationBase(requestId, action, step, message, page), INotification
{ };

public class SyncProcessingCompletedNotification
    : INotification
{
    public Guid RequestId { get; set; }
    public string Message { get; set; }
    public bool HasReport { get; set; }
    public bool HasChanges { get; set; }
    /// <summary>
    /// May be null; the progress handler then falls back to a placeholder description.
    /// </summary>
    public SyncProcessingStep Step { get; set; }

    public SyncProcessingCompletedNotification(
        Guid requestId,
        bool hasReport,
        bool hasChanges,
        SyncProcessingStep step,
        string message)
    {
        RequestId = requestId;
        HasReport = hasReport;
        HasChanges = hasChanges;
        Message = message;
        Step = step;
    }
}

public class SyncProcessingErrorNotification : INotification
{
    public Guid RequestId { get; set; }
    public string ErrorMessage { get; set; }

    public SyncProcessingErrorNotification(Guid requestId, string message)
    {
        RequestId = requestId;
        ErrorMessage = message;
    }
}
