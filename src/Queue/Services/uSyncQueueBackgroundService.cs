/*
 * Processes one queued item at a time. A static single-slot semaphore serialises this across
 * instances, and a caller waits up to ten minutes for the slot. The item is peeked by reference
 * key, or from the head of the queue, and checked for readiness. It is then deleted from the queue
 * before any processor runs, and its log entry is moved to Processing. Each processor registered
 * for the item's action runs in turn. The first failure records the error on the log entry and
 * returns, while completed results mark the entry Scheduled or Completed. Messages from every
 * processor are joined into the success result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Processors;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;

namespace uSync.Expansions.Core.Queue.Services;

/// <summary>
///  service that can be called from background processes 
///  to deal with queued tasks
/// </summary>
internal class uSyncQueueBackgroundService : ISyncQueueBackgroundService
{
    private readonly ILogger<uSyncQueueBackgroundService> _logger;
    private readonly ISyncQueueService _queueService;
    private readonly ISyncLogEntryService _logEntryService;
    private readonly SyncQueueProcessorCollection _queueProcessors;

    /// <summary>
    /// The field is static, so one slot is shared by every instance. Release happens in the finally
    /// block, so the early returns and exceptions still free it.
    /// </summary>
    internal static SemaphoreSlim ProcessingSemaphore = new(1, 1);

    public uSyncQueueBackgroundService(
        ILogger<uSyncQueueBackgroundService> logger,
        ISyncQueueService queueService,
        SyncQueueProcessorCollection queueProcessors,
        ISyncLogEntryService queueJobService)
    {
        _logger = logger;
        _queueService = queueService;
        _queueProcessors = queueProcessors;
        _logEntryService = queueJobService;
    }

    public async Task<Attempt<QueueProcessingResult>> ProcessQueueItem(Guid? referenceKey)
    {
        // WaitAsync returns false once the timeout passes, and control then falls through to the
        // timed-out failure at the end.
        if (await ProcessingSemaphore.WaitAsync(TimeSpan.FromMinutes(10))) // waiting up to ten minutes for a semaphore slot 
        {
            try
            {
                // Peek does not remove the item. With a null or empty key it reads the head of the
                // queue.
                var itemToProcess = _queueService.Peek(referenceKey);

                // An empty queue counts as success, so a caller can treat it as nothing to do.
                if (itemToProcess == null)
                    return Attempt.Succeed(new QueueProcessingResult("No item in queue"));

                // check if the top item is ready
                if (itemToProcess is null || !itemToProcess.IsReady())
                    return Attempt.Fail(new QueueProcessingResult("Not ready")
                    {
                        ScheduledDate = itemToProcess.ReadyAt(),
                    });

                // now we grab it from the queue - delete removes it. 
                // so its not being process twice by another thread or something
                _queueService.Delete(itemToProcess.Id);

                // do we still have the item
                if (itemToProcess == null)
                    return Attempt.Succeed(new QueueProcessingResult("No item in queue"));

                // The item has already left the queue here, so an item without an action is
                // dropped rather than retried.
                if (string.IsNullOrEmpty(itemToProcess.Action))
                    return Attempt.Fail(new QueueProcessingResult("No Action in item"));

                // The action name is passed as the message, so the log entry shows which action is
                // running.
                _logEntryService.UpdateStatus(itemToProcess.ReferenceKey, LogEntrtyStatus.Processing, itemToProcess.Action);

                var messages = new List<string?>();

                // process each processor for the item.
                foreach (var processor in _queueProcessors.GetProcessors(itemToProcess.Action))
                {
                    // Processors run sequentially in collection order, and each one is awaited
                    // before the next starts.
                    var attempt = await processor.Process(itemToProcess);

                    if (!attempt.Success)
                    {
                        // failed processing, 
                        _logger.LogError("Error Processing item in queue {error}", attempt.Result.Error);

                        // On failure the log entry is fetched and the error is stored as JSON in
                        // its Data. That keeps the details after the item has left the queue.
                        var entry = _logEntryService.GetByReference(itemToProcess.ReferenceKey);
                        if (entry is not null)
                        {
                            entry.Data = JsonConvert.SerializeObject(attempt.Result.Error);
                            entry.Status = LogEntrtyStatus.Error;
                            entry.Message = attempt.Result.Error?.Message ?? "Error processing";

                            _logEntryService.Save(entry);
                        }

                        // Returning the failed attempt skips any remaining processors for this
                        // item.
                        return attempt;
                    }

                    // A result that is not Complete leaves the entry at Processing. A scheduled
                    // completion records the new date instead of finishing the entry.
                    if (attempt.Result.Complete is true)
                    {
                        if (attempt.Result.Scheduled is true)
                        {
                            _logEntryService.UpdateStatus(itemToProcess.ReferenceKey, LogEntrtyStatus.Scheduled, scheduledDate: attempt.Result.ScheduledDate);
                        }
                        else
                        {
                            // For example, a result with Complete true, Scheduled false and a null
                            // Message marks the entry Completed with the message "Done".
                            _logEntryService.UpdateStatus(itemToProcess.ReferenceKey, LogEntrtyStatus.Completed, attempt.Result.Message ?? "Done");
                        }
                    }

                    // Null messages are kept and join as empty text. For example, Done followed by
                    // null gives "Done,".
                    messages.Add(attempt.Result.Message);
                }

                return Attempt.Succeed(new QueueProcessingResult(string.Join(",", messages)));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while processing in the background");
                // Exceptions become a failed attempt carrying the exception message, so the caller
                // never sees the throw.
                return Attempt.Fail(new QueueProcessingResult(ex.Message));
            }
            finally
            {
                ProcessingSemaphore.Release();
            }
        }

        return Attempt.Fail(new QueueProcessingResult("timed out waiting for queue"));
    }
}
