/*
 * Exposes the queue repository as peek, dequeue, enqueue, list, delete and clear operations. Each
 * operation runs inside an auto-completing Umbraco core scope. The overloads that take a request
 * id fall back to the head-of-queue version when the id is null or empty. Otherwise they pass the
 * id and a force flag, false by default, to the repository. Enqueue fills in an unset submitted
 * date and publishes ItemQueuedNotification after the repository call.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Notifications;
using uSync.Expansions.Core.Queue.Persistence;
using uSync.Expansions.Core.Queue.Persistence.Models;
using uSync.Expansions.Core.Services;

using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Scoping;

namespace uSync.Expansions.Core.Queue.Services;

/// <summary>
///  Service for the queued tasks (so we don't perform actions in a middleware or a 
///  messy context switch
/// </summary>
internal class uSyncQueueService : SyncBaseService<QueuedItem, QueuedItemDto>, ISyncQueueService
{
    private readonly ISyncQueueRepository _repository;
    private readonly IEventAggregator _eventAggregator;

    public uSyncQueueService(
        ICoreScopeProvider scopeProvider,
        ISyncQueueRepository queueRepository,
        ILogger<uSyncQueueService> logger,
        CompleteManager completeManager,
        IEventAggregator eventAggregator)
        : base(scopeProvider, queueRepository, logger, completeManager, "uSyncQueue", "1.0")
    {
        _repository = queueRepository;
        _eventAggregator = eventAggregator;
    }


    public QueuedItem? Peek()
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.Peek();
    }

    public QueuedItem? Peek(Guid? requestId)
        => Peek(requestId, false);

    public QueuedItem? Peek(Guid? requestId, bool force)
    {
        // A null or empty id falls through to the head-of-queue lookup, so the force flag only
        // takes effect when a real id is given.
        if (requestId != null && requestId != Guid.Empty)
        {
            using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
            return _repository.Peek(requestId.Value, force);
        }

        return Peek();
    }


    public QueuedItem? Dequeue(Guid? requestId)
        => Dequeue(requestId, false);

    /// <summary>
    /// This follows the same fallback as Peek: without a usable id, it takes the head of the queue
    /// and ignores force.
    /// </summary>
    public QueuedItem? Dequeue(Guid? requestId, bool force)
    {
        if (requestId != null && requestId != Guid.Empty)
        {
            using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
            return _repository.Dequeue(requestId.Value, force);
        }

        return Dequeue();
    }

    public QueuedItem? Dequeue()
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.Dequeue();
    }

    public QueuedItem Enqueue(QueuedItem item)
    {
        // DateTime.MinValue marks a submitted time that was never set. It is replaced with the
        // configured minimum scheduled date, not the current time.
        if (item.Submitted == DateTime.MinValue)
            item.Submitted = uSyncExpansions.Queue.ScheduledMinDate;


        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        var queuedItem = _repository.Enqueue(item);

        // The notification carries the item that was passed in, not the value the repository
        // returned.
        _eventAggregator.Publish(new ItemQueuedNotification(item));

        return queuedItem;
    }

    public IEnumerable<QueuedItem> List()
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.List();
    }

    public IEnumerable<QueuedItem> List(int limit)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.List(limit);
    }

    public PagedResult<QueuedItem> List(int page, int pageSize)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.List(page, pageSize);
    }

    /// <summary>
    /// Deletes by the item's Id. The background service uses this to remove an item before
    /// processing it.
    /// </summary>
    public void Delete(Guid referenceId)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        _repository.Delete(referenceId);
    }

    /// <summary>
    /// Clear empties the whole queue inside a single scope.
    /// </summary>
    public void Clear()
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        _repository.Clear();
    }
}
