/*
 * Adds the items, options, client and user to a pack request.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using uSync.BackOffice;
using uSync.Core.Sync;

namespace uSync.Expansions.Core;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackRequestItemsBase : SyncPackRequestBase
{
    public IEnumerable<SyncItem>? Items { get; set; }
    public SyncPackOptions? Options { get; set; }
    public string? ClientId { get; set; }
    public string? User { get; set; }
    /// <summary>
    /// Callbacks are left out of JSON, so they can only be set in code.
    /// </summary>
    [JsonIgnore]
    public uSyncCallbacks? Callbacks { get; set; }
}
