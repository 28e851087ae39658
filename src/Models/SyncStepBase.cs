using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core.Models;

/// <summary>
///  class defines an abstract sync step (like a task report)
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public abstract class SyncStepBase
{
    /// <summary>
    /// Whether or not this step is enabled
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    ///  Constructor
    /// </summary>
    public SyncStepBase(string name)
    {
        // Alias starts out equal to Name; set it afterwards if it should differ.
        Name = name;
        Alias = name;
    }

    /// <summary>
    ///  Constructor
    /// </summary>
    public SyncStepBase(string name, string icon)
        : this(name)
    {
        // Only steps with a non-blank icon appear in the progress list built by
        // SyncStepProgressHelper.
        Icon = icon;
    }

    /// <summary>
    ///  Name of the step.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    ///  Alias of the step.
    /// </summary>
    public string Alias { get; set; }

    /// <summary>
    ///  Icon for the step.
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    ///  Does this step have the report for local reports.
    /// </summary>
    public bool IsReportStep { get; set; }

    /// <summary>
    ///  is this the first remote step.
    /// </summary>
    public bool IsFirstRemoteStep { get; set; }
}
