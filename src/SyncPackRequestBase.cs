/*
 * Holds the paging and handler selection shared by pack requests, serialized with camel-case
 * names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackRequestBase
{
    /// <summary>
    /// Defaults to "All" when the request JSON leaves out the handler group.
    /// </summary>
    public string HandlerGroup { get; set; } = "All";

    public Guid RequestId { get; set; }

    public int PageNumber { get; set; }

    public int PageSize { get; set; }

    public string? HandlerFolder { get; set; }

    public string? HandlerSet { get; set; }

    public bool IsBackgroundRequest { get; set; }

    public Dictionary<string, object> AdditionalData { get; set; } = [];
}
