using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core.Models;

/// <summary>
///  Sync Step class, that describes some kind of status that we are currently working towards.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncStepStatus
{
    /// <summary>
    ///  Name of the step (for our display text)
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    ///  icon to use in the front end/
    /// </summary>
    public string Icon { get; set; } = string.Empty;

    /// <summary>
    ///  are we waiting / in progress etc.
    /// </summary>
    public StepStatus Status { get; set; }
}
