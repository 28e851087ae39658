/*
 * Keeps a work queue as rows in the queue table. Items are enqueued as rows, and then peeked at,
 * dequeued, listed, or cleared and deleted by reference key. Reads that pick an item sort by
 * highest priority, then earliest submitted, then earliest scheduled. Background Peek and Dequeue
 * skip interactive items, and Dequeue also waits until the scheduled time has passed, unless a
 * key-based dequeue is forced. Peek, Dequeue, Enqueue and Clear run under one lock per repository
 * instance; List and Delete do not take it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using NPoco;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Extensions;

using uSync.Expansions.Core.Persistance;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Persistence.Models;

namespace uSync.Expansions.Core.Queue.Persistence;

/// <summary>
///  Set of operations that interact with the queue table
/// </summary>
internal class uSyncQueueRepository : SyncReposistoryBase<QueuedItemDto, QueuedItem>, ISyncQueueRepository
{
    // we lock all the database calls to stop locking from SQLCE they are very file locky.
    private object _lock = new object();

    public uSyncQueueRepository(IScopeAccessor scopeAccessor, ILogger<SyncReposistoryBase<QueuedItemDto, QueuedItem>> logger) : base(scopeAccessor, logger, uSyncExpansions.Queue.QueueTable)
    { }

    /// <summary>
    /// Returns the top item with this key without removing it. It does not filter on interactive or
    /// scheduled time, so it can return an item that Dequeue(key, false) would not yet take.
    /// </summary>
    public QueuedItem Peek(Guid key, bool force)
    {
        lock (_lock)
        {
            var sql = GetBaseQuery(false)
                .Where<QueuedItemDto>(x => x.ReferenceKey == key);

            sql = sql.OrderByDescending<QueuedItemDto>(x => x.Priority)
                .OrderBy<QueuedItemDto>(x => x.Submitted)
                .OrderBy<QueuedItemDto>(x => x.Scheduled);

            var queued = Database.FirstOrDefault<QueuedItemDto>(sql);

            if (queued != null)
            {
                return ConvertToModel(queued);
            }

            return null;
        }
    }

    /// <summary>
    /// Only non-interactive items are considered, but there is no scheduled-time filter, so the
    /// item returned may still be waiting for Dequeue().
    /// </summary>
    public QueuedItem Peek()
    {
        lock (_lock)
        {
            var sql = GetBaseQuery(false)
                .Where<QueuedItemDto>(x => x.Interactive == false)
                .OrderByDescending<QueuedItemDto>(x => x.Priority)
                .OrderBy<QueuedItemDto>(x => x.Submitted)
                .OrderBy<QueuedItemDto>(x => x.Scheduled);

            var queued = Database.FirstOrDefault<QueuedItemDto>(sql);

            if (queued != null)
            {
                return ConvertToModel(queued);
            }

            return null;
        }
    }

    /// <summary>
    /// Takes a row by primary key whatever its priority, interactive flag or scheduled time.
    /// </summary>
    public QueuedItem Dequeue(int id)
    {
        lock (_lock)
        {
            var query = GetBaseQuery(false)
                .Where<QueuedItemDto>(x => x.Id == id);

            return DequeueInternal(query);
        }
    }

    public QueuedItem Dequeue(Guid key, bool force)
    {
        lock (_lock)
        {
            var query = GetBaseQuery(false)
                .Where<QueuedItemDto>(x => x.ReferenceKey == key);

            // all queued items can be force added.
            // interactive items don't need to wait for their scheduled time to happen.

            if (!force) query = query.Where<QueuedItemDto>(x => x.Scheduled < DateTime.Now);

            // Not reassigned to query, so this relies on the ordering being appended to the same
            // Sql object.
            query.OrderByDescending<QueuedItemDto>(x => x.Priority)
            .OrderBy<QueuedItemDto>(x => x.Submitted)
            .OrderBy<QueuedItemDto>(x => x.Scheduled);

            return DequeueInternal(query);
        }
    }

    public QueuedItem Dequeue()
    {
        lock (_lock)
        {
            // An item scheduled an hour from now is passed over until that hour is up, even if it
            // has the highest priority.
            var query = GetBaseQuery(false)
                .Where<QueuedItemDto>(x => x.Interactive == false &&
                x.Scheduled < DateTime.Now)
                .OrderByDescending<QueuedItemDto>(x => x.Priority)
                .OrderBy<QueuedItemDto>(x => x.Submitted)
                .OrderBy<QueuedItemDto>(x => x.Scheduled);

            return DequeueInternal(query);
        }
    }

    /// <summary>
    /// Callers hold _lock, so within one instance the read and the delete are not interleaved with
    /// another locked queue call. The read happens before the transaction opens.
    /// </summary>
    private QueuedItem DequeueInternal(Sql sql)
    {
        try
        {
            var queued = Database.FirstOrDefault<QueuedItemDto>(sql);

            // Nothing matched, so nothing is deleted.
            if (queued == null) return null;

            using (var transaction = Database.GetTransaction())
            {
                // Deleting by id removes only this row, even when other rows share its reference
                // key.
                Database.Delete<QueuedItemDto>(queued.Id);
                transaction.Complete();
            }

            // Built from the row read before deletion, so it carries the database id.
            return ConvertToModel(queued);
        }
        catch(Exception ex)
        {
            // Logs, then rethrows with the original stack, so callers still see the failure.
            logger.LogError(ex, "Error Dequeuing");
            throw;
        }
    }

    /// <summary>
    /// NPoco puts the generated id on the DTO; the object returned is the caller's own item,
    /// unchanged.
    /// </summary>
    public QueuedItem Enqueue(QueuedItem item)
    {
        lock (_lock)
        {
            var dto = ConvertToDTO(item);
            Database.Insert(dto);

            return item;
        }
    }

    /// <summary>
    /// Loads every row and deletes them one at a time inside one transaction, which is completed
    /// only after all deletes succeed.
    /// </summary>
    public void Clear()
    {
        lock (_lock)
        {
            using (var tx = Database.GetTransaction())
            {
                var sql = GetBaseQuery(false);
                Database.Fetch<QueuedItemDto>(sql).ForEach(i => { Database.Delete(i); });
                tx.Complete();
            }
        }
    }

    /// <summary>
    /// NPoco runs the paged query and also counts all rows, so the result carries the total for
    /// computing page numbers.
    /// </summary>
    public PagedResult<QueuedItem> List(int page, int pageSize)
    {
        var sql = GetBaseQuery(false)
            .OrderByDescending<QueuedItemDto>(x => x.Priority)
            .OrderBy<QueuedItemDto>(x => x.Submitted)
            .OrderBy<QueuedItemDto>(x => x.Scheduled);

        var result = Database.Page<QueuedItemDto>(page, pageSize, sql);

        return new PagedResult<QueuedItem>(result.TotalItems, result.CurrentPage, result.ItemsPerPage)
        {
            Items = result.Items.Select(ConvertToModel),
        };
    }

    public IEnumerable<QueuedItem> List(int limit)
    {
        // SelectTop caps the rows at limit while keeping the same queue order.
        var sql = GetBaseQuery(false)
            .SelectTop(limit)
            .OrderByDescending<QueuedItemDto>(x => x.Priority)
            .OrderBy<QueuedItemDto>(x => x.Submitted)
            .OrderBy<QueuedItemDto>(x => x.Scheduled);

        var result = Database.Fetch<QueuedItemDto>(sql);
        return result.Select(ConvertToModel);
    }

    public IEnumerable<QueuedItem> List()
    {
        // Returns the whole queue in queue order, with no paging.
        var sql = GetBaseQuery(false)
            .OrderByDescending<QueuedItemDto>(x => x.Priority)
            .OrderBy<QueuedItemDto>(x => x.Submitted)
            .OrderBy<QueuedItemDto>(x => x.Scheduled);

        var result = Database.Fetch<QueuedItemDto>(sql);
        return result.Select(ConvertToModel);
    }

    /// <summary>
    /// Delete all queue entries with a given ReferenceKey
    /// </summary>
    public void Delete(Guid referenceKey)
    {
        // Runs without _lock; one bulk delete by key, then a re-read that deletes any rows still
        // found with the key, all in one transaction.
        using (var tx = Database.GetTransaction())
        {
            // delete all items with that ref key
            Database.Execute(Sql().Delete<QueuedItemDto>().Where<QueuedItemDto>(x => x.ReferenceKey == referenceKey));

            // double check incase something else has added records in the interim.
            var sql = GetBaseQuery(false)
                .Where<QueuedItemDto>(x => x.ReferenceKey == referenceKey);

            Database.Fetch<QueuedItemDto>(sql).ForEach(i => { Database.Delete(i); });

            tx.Complete();
        }
    }

    /// <summary>
    /// A new item left with default dates is stored with ScheduledMinDate as its scheduled time and
    /// the current local time as submitted, so it sorts by when it was enqueued.
    /// </summary>
    protected override QueuedItemDto ConvertToDTO(QueuedItem model)
        => new QueuedItemDto
        {
            Id = model.Id,
            Name = model.Name,
            Action = model.Action,
            Data = model.Data,
            Priority = model.Priority,
            ReferenceKey = model.ReferenceKey,
            Scheduled = (model.Scheduled == DateTime.MinValue) ? uSyncExpansions.Queue.ScheduledMinDate : model.Scheduled,
            Submitted = (model.Submitted == DateTime.MinValue) ? DateTime.Now : model.Submitted,
            Interactive = model.Interactive,
            User = model.User,
        };

    /// <summary>
    /// A straight copy, so after a round trip Scheduled holds ScheduledMinDate rather than
    /// DateTime.MinValue.
    /// </summary>
    protected override QueuedItem ConvertToModel(QueuedItemDto dto)
        => new QueuedItem
        {
            Id = dto.Id,
            Name = dto.Name,
            Action = dto.Action,
            Data = dto.Data,
            Priority = dto.Priority,
            ReferenceKey = dto.ReferenceKey,
            Scheduled = dto.Scheduled,
            Submitted = dto.Submitted,
            Interactive = dto.Interactive,
            User = dto.User,
        };
}
