using System;
using System.Collections.Generic;

namespace uSync.Expansions.Core.Processing.Models;


/// <summary>
/// Serialized into a queued item and rebuilt on each pass; Id ties all passes of one job together.
/// </summary>
public class SyncProcessingRequest
{
    public Guid Id { get; set; }

    public string Strategy { get; set; }
    
    public SyncProcessingRequestAction Action { get; set; }

    // Options we carry with us.
    public Dictionary<string, object> Options { get; set; } = new();

    public string User { get; set; }

    /// <summary>
    ///  just for record keeping
    /// </summary>
    public string Title { get; set; }
    /// <summary>
    /// Copied unchanged into every follow-on request.
    /// </summary>
    public string Source { get; set; }
}

/// <summary>
/// Position in the run: action alias, step, optional sub step and page.
/// </summary>
public class SyncProcessingRequestAction
{
    /// <summary>
    ///  such as report, or updates
    /// </summary>
    public string Alias { get; set; }

    /// <summary>
    ///  report, changes, cleanup etc.
    /// </summary>
    public string Step { get; set; }

    /// <summary>
    ///  sub step covers reports / content etc
    /// </summary>
    public string SubStep { get; set; } = string.Empty;

    /// <summary>
    ///  Tracks current page
    /// </summary>
    public int Page { get; set; }
    public int PageSize { get; set; }

    /// <summary>
    /// Makes a copy with a new sub step and the same alias, step and paging.
    /// </summary>
    public static SyncProcessingRequestAction Clone(SyncProcessingRequestAction action, string subStep)
    {
        return new SyncProcessingRequestAction
        {
            Alias = action.Alias,
            Step = action.Step,
            Page = action.Page,
            PageSize = action.PageSize,

            SubStep = subStep
        };
    }

    /// <summary>
    /// Straight copy that keeps the current sub step.
    /// </summary>
    public static SyncProcessingRequestAction Clone(SyncProcessingRequestAction action)
        => Clone(action, action.SubStep);
}
