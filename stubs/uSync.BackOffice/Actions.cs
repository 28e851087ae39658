// Stand-in for the sync library's uSync.BackOffice namespace (not available here): the action
// record every export/report/import step returns, its helper, progress callbacks, the constants,
// and the option and node types the import and report calls take.
using Newtonsoft.Json;

using uSync.BackOffice.Syncronization;
using uSync.Core;

namespace uSync.BackOffice;

/// <summary>
///  One thing that was (or would be) done to one item. Plain settable members, so it round-trips
///  through JSON; the item key is written as "key".
/// </summary>
public class uSyncAction
{
    [JsonProperty("key")]
    public Guid key { get; set; }

    public bool Success { get; set; }
    public ChangeType Change { get; set; }
    public string Name { get; set; } = string.Empty;
    public string ItemType { get; set; } = string.Empty;
    public string HandlerAlias { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;

    public static uSyncAction SetAction(bool success, string name, string type, ChangeType change)
        => new()
        {
            Success = success,
            Name = name,
            ItemType = type,
            Change = change,
        };
}

/// <summary>
///  Builds actions for items of type <typeparamref name="TObject"/>.
/// </summary>
public static class uSyncActionHelper<TObject>
{
    /// <summary>
    ///  A successful report action.
    /// </summary>
    public static uSyncAction ReportAction(ChangeType change, string name, string path, string fileName, Guid key, string handlerAlias, string message)
        => new()
        {
            Success = true,
            Change = change,
            Name = name,
            Path = path,
            FileName = fileName,
            key = key,
            HandlerAlias = handlerAlias,
            Message = message,
            ItemType = typeof(TObject).Name,
        };
}

/// <summary>
///  Progress callbacks; Update is never null (a no-op when none is given).
/// </summary>
public class uSyncCallbacks
{
    public uSyncCallbacks()
        : this(null)
    { }

    public uSyncCallbacks(SyncUpdateCallback? update)
    {
        Update = update ?? ((_, _, _) => { });
    }

    public SyncUpdateCallback Update { get; }
}

public static class uSyncBackOfficeConstants
{
    public static class Groups
    {
        public const string Settings = "Settings";
        public const string Content = "Content";
    }
}

/// <summary>
///  One sync file in import order. Only the path is kept (the XML is read from it again).
/// </summary>
public class OrderedNodeInfo
{
    public string FileName { get; set; } = string.Empty;
    public Guid Key { get; set; }
    public string Alias { get; set; } = string.Empty;
    public int Level { get; set; }
    public string HandlerAlias { get; set; } = string.Empty;
}

/// <summary>
///  Options for one page of a report or import.
/// </summary>
public class uSyncPagedImportOptions
{
    public Guid ImportId { get; set; }
    public string HandlerSet { get; set; } = string.Empty;
    public uSyncCallbacks? Callbacks { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
    public Dictionary<string, string> Settings { get; set; } = [];
    public bool IncludeDisabledHandlers { get; set; }
    public int ProgressMin { get; set; }
    public int ProgressMax { get; set; }
    public bool PauseDuringImport { get; set; }
    public bool EnableRollback { get; set; }
    public int UserId { get; set; } = -1;
    public string[] Folders { get; set; } = [];
}
