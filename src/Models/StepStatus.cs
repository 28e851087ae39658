/*
 * Step states, serialized by Json.NET as their names, so renaming a member changes the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace uSync.Expansions.Core.Models;

[JsonConverter(typeof(StringEnumConverter))] // for newtonsoft json.net support
public enum StepStatus
{
    Pending = 0,
    InProgress = 1,
    Complete = 2,
    InError = 10
}
