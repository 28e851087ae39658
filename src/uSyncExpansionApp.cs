using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core;

/// <summary>
/// default uSync Complete Expansion, that actually does nothing
/// but will tell you want level of licence you have.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class uSyncExpansionApp : ISyncExpansion
{
    /// <summary>
    /// Alias of the expansion
    /// </summary>
    public string Alias => "uSyncComplete";

    /// <summary>
    ///  Name of the expansion
    /// </summary>
    public string Name => "uSync Complete";

    /// <summary>
    /// Version of the expansion
    /// </summary>
    public string Version => "9.0.0";

    /// <summary>
    ///  default trial period
    /// </summary>
    public static int defaultTrialPeriod => 60;

    /// <summary>
    /// Length of the trial period in days
    /// </summary>
    public int TrialPeriod => defaultTrialPeriod;

    /// <summary>
    ///  default constructor for us
    /// </summary>
    public uSyncExpansionApp() { }
}
