namespace uSync.Expansions.Core.Queue.Models;

/// <summary>
///  Extension methods for the queued item
/// </summary>
public static class QueuedItemExtensions
{
    /// <summary>
    ///  Return true if the job is ready to run
    /// </summary>
    public static bool IsReady(this QueuedItem item)
        => item.ReadyAt() <= DateTime.Now;

    /// <summary>
    ///  Returns when an item is ready to run
    /// </summary>
    public static DateTime ReadyAt(this QueuedItem item)
        => item.Scheduled;
}
