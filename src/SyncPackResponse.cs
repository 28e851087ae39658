using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using uSync.BackOffice;
using uSync.Core;
using uSync.Core.Sync;

namespace uSync.Expansions.Core;


/// <summary>
/// An instance of a sync import or export to be sent back
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackResponse : SyncPackItemResponseBase
{
    /// <summary>
    /// default responses object
    /// </summary>
    public SyncPackResponse() { }

    /// <summary>
    /// Only sets Success, leaving NextFolder null and ResetPaging false, so the caller is not told
    /// to restart paging.
    /// </summary>
    public SyncPackResponse(bool success)
    {
        Success = success;
    }

    #region paging

    /// <summary>
    /// lets the caller know which folder to use for the next page
    /// </summary>
    public string NextFolder { get; set; }


    /// <summary>
    /// indicates to the caller that they should start again...
    /// </summary>
    public bool ResetPaging { get; set; }

    #endregion
}

/// <summary>
/// helpers to format the responses, as that is useful when making sure the work done
/// is right in all cases
/// </summary>
public static class SyncPackResponseHelper
{
    /// <summary>
    /// generate a failed response, with a message.
    /// </summary>
    public static SyncPackResponse Fail(string message)
        => new SyncPackResponse() { Success = false, Message = message, AllPagesProcessed = true, Total = 0 };


    /// <summary>
    ///  simply state that we have done the job, no actions etc
    /// </summary>
    public static SyncPackResponse Succeed()
        => new SyncPackResponse(true) { AllPagesProcessed = true };

    /// <summary>
    /// Total counts items in this request only; complete false tells the caller to ask for another
    /// page.
    /// </summary>
    public static SyncPackResponse Succeed(int total, bool complete)
        => new SyncPackResponse(true) { Total = total, AllPagesProcessed = complete };

    /// <summary>
    /// Total is left at zero here, so callers showing progress get no count from this reply.
    /// </summary>
    public static SyncPackResponse Succeed(bool complete)
        => new SyncPackResponse(true) { AllPagesProcessed = complete };

    /// <summary>
    /// AllPagesProcessed stays false, so a caller looping on it will request another page after
    /// this one.
    /// </summary>
    public static SyncPackResponse Succeed(IEnumerable<uSyncAction> actions, int total)
        => new SyncPackResponse(true) { Actions = actions, Total = total };

    public static SyncPackResponse Succeed(IEnumerable<uSyncAction> actions, int total, bool complete)
       => new SyncPackResponse(true) { Actions = actions, Total = total, AllPagesProcessed = complete };

    /// <summary>
    /// pagedFolder becomes NextFolder, the folder the caller should send back for the next page.
    /// </summary>
    public static SyncPackResponse Succeed(IEnumerable<uSyncAction> actions, string pagedFolder, int total, bool complete)
        => new SyncPackResponse(true)
        {
            Actions = actions,
            Total = total,
            NextFolder = pagedFolder,
            AllPagesProcessed = complete
        };
}
