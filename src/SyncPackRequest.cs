/*
 * A pack request that adds a target folder and whether disabled handlers are included.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackRequest : SyncPackRequestItemsBase
{
    public string? Folder { get; set; }

    public bool IncludeDisabledHandlers { get; set; }
}
