using Umbraco.Cms.Core.Notifications;

using uSync.Expansions.Core.Queue.Models;

namespace uSync.Expansions.Core.Queue.Notifications;

/// <summary>
///  Event raised when an item is queued.
/// </summary>
public class ItemQueuedNotification : INotification
{
    /// <summary>
    ///  Queued Item
    /// </summary>
    public QueuedItem? QueuedItem { get; set; }

    /// <summary>
    ///  Create an instance of the ItemQueued event.
    /// </summary>
    public ItemQueuedNotification(QueuedItem? queuedItem)
    {
        // Null is allowed; the handler ignores notifications without an item.
        this.QueuedItem = queuedItem;
    }
}
