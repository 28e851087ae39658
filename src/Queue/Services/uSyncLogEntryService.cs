/*
 * Wraps the log entry repository so each read and write runs inside an auto-completing Umbraco
 * core scope. Every write goes through Internal_SaveAndNotify, which saves the entry and publishes
 * SyncLogEntrySavedNotification with the repository's saved result. AddAndQueue builds a log entry
 * from a QueuedItem and can also enqueue that item through the queue service. UpdateStatus changes
 * an existing entry only when its status differs. The write methods catch exceptions and log them
 * as warnings instead of throwing, so AddAndQueue's false return is the only failure a caller
 * sees.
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
///  lots of helper slims around the queue service, 
///  mainly for getting things out and naking the process code easier 
///  to read
/// </summary>
public class uSyncLogEntryService : SyncBaseService<SyncLogEntry, SyncLogEntryDto>, ISyncLogEntryService
{
    private readonly ISyncLogEntryRepository _repository;
    private readonly ISyncQueueService _queueService;
    private readonly IEventAggregator _eventAggregator;

    public uSyncLogEntryService(
        ICoreScopeProvider scopeProvider,
        ISyncLogEntryRepository repository,
        ILogger<uSyncLogEntryService> logger,
        CompleteManager completeManager,
        ISyncQueueService queueService,
        IEventAggregator eventAggregator)
        : base(scopeProvider, repository, logger, completeManager, "uSyncQueue", "1.0")
    {
        _repository = repository;
        _queueService = queueService;
        _eventAggregator = eventAggregator;
    }

    public IEnumerable<SyncLogEntry> GetOldEntries(int daysOld)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.GetOldEntries(daysOld);
    }

    public SyncLogEntry? GetByReference(Guid reference)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.GetByReference(reference);
    }

    public PagedResult<SyncLogEntry> PagedByStatus(LogEntrtyStatus status, int page, int pageSize)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.GetPagedByStatus(status, page, pageSize);
    }

    public PagedResult<SyncLogEntry> PagedByStatusRange(LogEntrtyStatus from, LogEntrtyStatus to, int page, int pageSize)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        return _repository.GetPagedByStatusRange(from, to, page, pageSize);
    }

    /// <summary>
    /// The override routes outside saves through the notifying path. A failure is logged and the
    /// item passed in is still returned.
    /// </summary>
    public override SyncLogEntry Save(SyncLogEntry item)
    {
        try
        {
            Internal_SaveAndNotify(item);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to save log entry"); 
        }

        return item;
    }

    public void AddEntry(SyncLogEntry entry)
    {
        try
        {
            // A completed entry gets its completion time stamped here, in server local time,
            // before it is saved.
            if (entry.Status == LogEntrtyStatus.Completed)
                entry.Completed = DateTime.Now;

            using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
            Internal_SaveAndNotify(entry);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to add entry");
        }
    }

    /// <summary>
    /// Returns false only when an exception is thrown. The entry copies its identity, action,
    /// timing and user from the item, and starts with an empty message.
    /// </summary>
    public bool AddAndQueue(QueuedItem item, LogEntrtyStatus entryStatus, bool addToQueue)
    {
        try
        {
            var entry = new SyncLogEntry()
            {
                ReferenceKey = item.ReferenceKey,
                MessageType = item.Action,
                Name = item.Name,
                Scheduled = item.Scheduled,
                Submitted = item.Submitted,
                Status = entryStatus,
                User = item.User,
                Message = string.Empty,
            };

            if (entryStatus == LogEntrtyStatus.Completed)
                entry.Completed = DateTime.Now;

            // Enqueueing runs before the log entry is saved. If the save then throws, the item
            // stays queued even though the method returns false.
            if (addToQueue)
            {
                _queueService.Enqueue(item);
            }

            using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
            Internal_SaveAndNotify(entry);
            return true;

        }
        catch(Exception ex)
        {
            logger.LogWarning(ex, "Failed to add log entry");
            return false;
        }
    }


    public void UpdateStatus(Guid referenceKey, LogEntrtyStatus status, string? message = null, DateTime? scheduledDate = null)
    {
        try
        {
            using var scope = scopeProvider.CreateCoreScope(autoComplete: true);

            var entry = _repository.GetByReference(referenceKey);
            // A missing entry or an unchanged status does nothing. For example, calling with
            // Processing on an entry that is already Processing applies neither the message nor
            // the scheduled date.
            if (entry is not null && entry.Status != status)
            {
                entry.Status = status;

                // The optional values overwrite only when supplied; null keeps the stored
                // scheduled date and message.
                if (scheduledDate.HasValue)
                    entry.Scheduled = scheduledDate.Value;

                if (message is not null)
                    entry.Message = message;


                // if it's complete we also set the the completed date
                if (status == LogEntrtyStatus.Completed)
                    entry.Completed = DateTime.Now;

                Internal_SaveAndNotify(entry);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to update status");
        }
    }

    /// <summary>
    /// The notification carries the entry returned by the repository save, not the argument.
    /// </summary>
    private void Internal_SaveAndNotify(SyncLogEntry entry)
    {
        using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
        _eventAggregator.Publish(new SyncLogEntrySavedNotification(_repository.Save(entry)));

    }

    /// <summary>
    /// All deletions share one scope. An exception stops the loop and is logged, so ids before the
    /// failing one may already be deleted.
    /// </summary>
    public void Delete(int[] ids)
    {
        try
        {
            using var scope = scopeProvider.CreateCoreScope(autoComplete: true);
            foreach (var id in ids)
            {
                _repository.Delete(id);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to delete log entrties");
        }
    }

}
