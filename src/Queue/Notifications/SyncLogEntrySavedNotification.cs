using Umbraco.Cms.Core.Notifications;

using uSync.Expansions.Core.Queue.Models;

namespace uSync.Expansions.Core.Queue.Notifications;

/// <summary>
/// Event raised when a job has been saved
/// </summary>
public class SyncLogEntrySavedNotification: INotification
{
    /// <summary>
    /// the queued job
    /// </summary>
    public SyncLogEntry? QueuedJob { get; set; }

    /// <summary>
    /// Create an instance of the ItemQueued event.
    /// </summary>
    public SyncLogEntrySavedNotification(SyncLogEntry? logEntry)
    {
        // May be null; the hub handler sends whatever it holds to the clients unchanged.
        QueuedJob = logEntry;
    }

}
