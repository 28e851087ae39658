using uSync.Expansions.Core.Queue;

namespace uSync.Expansions.Core.Processing;

/// <summary>
///  Shared settings for Sync processing
/// </summary>
public static class SyncProcessing
{
    /// <summary>
    ///  Queue action for the processor
    /// </summary>
    public static string QueueAction = "SyncProcessing";

    /// <summary>
    ///  Default process is 100 - this will slide stuff up a little under queued items.
    /// </summary>
    public static int Priority = 100;

    /// <summary>
    /// Default number of items per page for processing.
    /// </summary>
    public static int DefaultPageSize = 25;

    /// <summary>
    /// Folder name for storing temp files during the processing
    /// </summary>
    public static string StorageFolder = "storage";
}
