/*
 * Carries the outcome of one processing pass: success, whether the run is complete, the next
 * action to run, the options carried forward and any results to store.
 */
using System;
using System.Collections.Generic;

using Umbraco.Cms.Core;

namespace uSync.Expansions.Core.Processing.Models;


public class SyncProcessingResponse
{
    public Dictionary<string, object> Options = [];

    public SyncProcessingResponse(bool success) => Success = success;

    public SyncProcessingResponse(Guid id, bool success) : this(success)
        => Id = id;

    /// <summary>
    ///  request succeeded.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    ///  request Id (if success)
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// When false, the queue processor builds a new request from Next and Options and enqueues it.
    /// </summary>
    public bool Complete { get; set; }
    
    public SyncProcessingRequestAction? Next { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// Results holding any entries are saved to storage by the queue processor under the run id.
    /// </summary>
    public Dictionary<string, object> Results { get; set; }
}
