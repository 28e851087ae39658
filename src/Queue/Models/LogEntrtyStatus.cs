/*
 * Log entry states in rising numeric order from New to Error, written by Json.NET as their names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace uSync.Expansions.Core.Queue.Models;

[JsonConverter(typeof(StringEnumConverter))] // for newtonsoft json.net support
public enum LogEntrtyStatus
{
    New = 0,
    Scheduled = 1,
    Processing = 10,
    Completed = 100,
    Error = 1000
}
