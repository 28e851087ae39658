using System;
using System.Threading.Tasks;

using uSync.Expansions.Core.Queue.Models;

using Umbraco.Cms.Core;

namespace uSync.Expansions.Core.Queue.Services;

/// <summary>
///  background processing of queue items.
/// </summary>
internal interface ISyncQueueBackgroundService
{
    /// <summary>
    /// process a single queue item (force it to the top of the queue) 
    /// </summary>
    Task<Attempt<QueueProcessingResult>> ProcessQueueItem(Guid? referenceKey = null);
}
