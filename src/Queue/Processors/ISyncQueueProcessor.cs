using Umbraco.Cms.Core;

using uSync.Expansions.Core.Queue.Models;

namespace uSync.Expansions.Core.Queue.Processors;

/// <summary>
///  Process a given queued item
/// </summary>
public interface ISyncQueueProcessor
{
    string Name { get; }
    string Action { get; }

    /// <summary>
    /// Returns the outcome as an Attempt, so a failure can be reported without throwing.
    /// </summary>
    Task<Attempt<QueueProcessingResult>> Process(QueuedItem item);
}
