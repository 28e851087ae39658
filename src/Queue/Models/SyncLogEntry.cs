using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core.Queue.Models;

/// <summary>
/// metadata about a log entry we want to keep
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncLogEntry
{
    /// <summary>
    /// Local id 
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Reference key for the job.
    /// </summary>
    public Guid ReferenceKey { get; set; }

    /// <summary>
    /// Name of the job
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Person Running the Job (if known)
    /// </summary>
    public string? User { get; set; }

    /// <summary>
    ///  date submitted (i.e added to the queue)
    /// </summary>
    public DateTime Submitted { get; set; } = DateTime.Now;

    /// <summary>
    ///  date scheduled (i.e when its to be run)
    /// </summary>
    public DateTime Scheduled { get; set; } = uSyncExpansions.Queue.ScheduledMinDate;

    /// <summary>
    ///  Log message 
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Number of changes recorded
    /// </summary>
    public int Changes { get; set; }

    /// <summary>
    /// Date completed
    /// </summary>
    public DateTime? Completed { get; set; }

    /// <summary>
    /// status of the job (created, queued,working, paused, completed, failed)
    /// </summary>
    public LogEntrtyStatus Status { get; set; }

    /// <summary>
    /// Type of job this was. 
    /// </summary>
    public string? MessageType { get; set; }


    /// <summary>
    /// any extra data
    /// </summary>
    public string? Data { get; set; }
}
