/*
 * Holds the details of one sync error as a record with init-only properties, which Newtonsoft
 * writes to JSON with camel-case names, so StackTrace becomes stackTrace.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using uSync.Core.Sync;

namespace uSync.Expansions.Core;

/// <summary>
///  view model to show sync errors in the UI
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record SyncErrorView
{
    public string Message { get; init; }
    public string Title { get; init; }
    public string Action { get; init; }
    public int StepIndex { get; init; }
    public string StepName { get; init; }
    public int PageNumber { get; init; }
    public string ClassName { get; init; }
    public string Method { get; init; }
    public string StackTrace { get; init; }
}
