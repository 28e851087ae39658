using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core.Queue.Models;

/// <summary>
///  Item on the Queue.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class QueuedItem
{
    /// <summary>
    /// Local queue Id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Reference Key for the item
    /// </summary>
    public Guid ReferenceKey { get; set; }

    /// <summary>
    /// Action of item on the queue (import/export/rollback)
    /// </summary>
    public string? Action { get; set; }

    /// <summary>
    ///  User Who added the Item
    /// </summary>
    public string? User { get; set; }

    /// <summary>
    /// Name - Useful for displaying on fronte.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    ///  Date the item was added.
    /// </summary>
    public DateTime Submitted { get; set; }

    /// <summary>
    /// Date that the item is scheduled to run.
    /// </summary>
    public DateTime Scheduled { get; set; }

    /// <summary>
    ///  Priority, lower last - 100 is default
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    ///  Is the job Interactive ( i.e we want the progress updates).
    /// </summary>
    public bool Interactive { get; set; }

    /// <summary>
    /// Json serialized settings to use for processing the job.
    /// </summary>
    public string? Data { get; set; }
}
