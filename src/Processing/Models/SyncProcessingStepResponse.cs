/*
 * Reports what a single step did for a request: its id, a message, flags that steer completion,
 * paging and the next sub-step, whether a report or changes were produced, and its results.
 */
using System;
using System.Collections.Generic;

namespace uSync.Expansions.Core.Processing.Models;

public class SyncProcessingStepResponse
{
    /// <summary>
    ///  id of the current action
    /// </summary>
    public SyncProcessingStepResponse(Guid id)
    {
        Id = id;
    }

    /// <summary>
    /// Private, so a completion flag is only set through the request constructor, which also
    /// carries the request's options over.
    /// </summary>
    private SyncProcessingStepResponse(Guid id, bool complete) : this(id)
        => StepComplete = complete;


    /// <summary>
    ///  take metadata from incoming request
    /// </summary>
    public SyncProcessingStepResponse(SyncProcessingRequest request, bool complete) : this(request.Id, complete)
        => Options = request.Options;

    public Guid Id { get; set; }
    public string Message { get; set; } = string.Empty;

    // flags to control processing
    public bool StepComplete { get; set; }
    public bool ResetPaging { get; set; }
    public string NextSubStep { get; set; }

    public bool ProducedReport { get; set; }
    public bool HasChanges { get; set; }

    public Dictionary<string, object> Options { get; set; }
    /// <summary>
    /// Keys match ignoring case, so "Items" and "items" address the same entry.
    /// </summary>
    public Dictionary<string, object> Results = new(StringComparer.OrdinalIgnoreCase);
}
