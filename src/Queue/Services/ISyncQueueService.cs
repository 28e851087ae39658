using System;
using System.Collections.Generic;

using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Services;

using Umbraco.Cms.Core.Models;

namespace uSync.Expansions.Core.Queue.Services;

/// <summary>
/// base definition for managing items in the sync queue.
/// </summary>
public interface ISyncQueueService : ISyncService<QueuedItem>
{
    /// <summary>
    /// clear the queue by removing all items.
    /// </summary>
    void Clear();

    /// <summary>
    /// delete a specific item by its reference id
    /// </summary>
    void Delete(Guid referenceId);

    /// <summary>
    /// add a new item to the bottom of the queue
    /// </summary>
    QueuedItem Enqueue(QueuedItem item);

    /// <summary>
    /// get items from the running queue
    /// </summary>
    IEnumerable<QueuedItem> List();

    /// <summary>
    /// list items in the queue starting at the top.
    /// </summary>
    IEnumerable<QueuedItem> List(int limit);

    /// <summary>
    ///  get a page of items in the queue.
    /// </summary>
    PagedResult<QueuedItem> List(int page, int pageSize);

    /// <summary>
    /// retrieve an item from the queue and remove it
    /// </summary>
    QueuedItem Dequeue();

    /// <summary>
    /// dequeue items associated with a specific request id
    /// </summary>
    QueuedItem Dequeue(Guid? requestId);


    /// <summary>
    /// Dequeue only if the queue is in a specific state
    /// </summary>
    QueuedItem Dequeue(Guid? requestId, bool force);


    /// <summary>
    /// Retrieve an item from the queue without removing it.
    /// </summary>
    QueuedItem Peek();

    /// <summary>
    /// peek items associated with a specific request id.
    /// </summary>
    QueuedItem Peek(Guid? requestId);

    /// <summary>
    /// Peek Only if in a specific state.
    /// </summary>
    QueuedItem Peek(Guid? requestId, bool force);

}
