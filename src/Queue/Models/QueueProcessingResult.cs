using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core.Queue.Models;

/// <summary>
///  Response from processing a Queued Item
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class QueueProcessingResult
{
    /// <summary>
    /// Create a new instance
    /// </summary>
    public QueueProcessingResult(string message)
    {
        // The defaults leave the result incomplete and unscheduled, with the scheduled date at the
        // queue minimum date.
        this.Message = message;
    }

    /// <summary>
    ///  Has the job processed completely
    /// </summary>
    public bool Complete { get; set; }

    /// <summary>
    ///  Has the job been scheduled to be re-run.
    /// </summary>
    public bool Scheduled { get; set; }

    /// <summary>
    ///  When is the job going to be scheduled
    /// </summary>
    public DateTime ScheduledDate { get; set; } = uSyncExpansions.Queue.ScheduledMinDate;

    /// <summary>
    ///  Any messages from the processing.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// If there is an error this will the error message
    /// </summary>
    public SyncErrorView? Error { get; set; }
}
