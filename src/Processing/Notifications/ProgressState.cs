/*
 * Processing progress states; Json.NET writes them by name, so renaming one changes the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace uSync.Expansions.Core.Processing.Notifications;

[JsonConverter(typeof(StringEnumConverter))] // for newtonsoft json.net support
public enum ProgressState
{
    Idle = 0,
    Processing = 1,
    Completed = 2,
    Error = 3
}
