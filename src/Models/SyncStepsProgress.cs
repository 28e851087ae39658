using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core.Models;

/// <summary>
///  ProgressReport is a serializable object we can change inside the
///  handler and that gets sent back down as part of the realtime SignalR progress.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncStepsProgress
{
    /// <summary>
    ///  the title of the current action in the process.
    /// </summary>
    public string? CurrentStepName { get; set; }

    /// <summary>
    ///  index of the current step.
    /// </summary>
    public int CurrentStepIndex { get; set; }

    /// <summary>
    ///  list of steps that you would like to include in the report.
    /// </summary>
    public IEnumerable<SyncStepStatus>? Steps { get; set; }
}
