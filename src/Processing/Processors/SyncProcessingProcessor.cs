/*
 * Runs one queued processing item and re-queues the follow-on work until the run reports it is
 * complete. The item's Data holds a JSON SyncProcessingRequest; the processing service runs it,
 * and any results are saved under the run id. If the response is not complete, a new request built
 * from the response's Next action and Options is enqueued with the same reference key, name, user
 * and priority. The chain of queued items is what carries a run's state from one pass to the next.
 */
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System;
using System.Threading.Tasks;

using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Processors;
using uSync.Expansions.Core.Queue.Services;

using Umbraco.Cms.Core;

namespace uSync.Expansions.Core.Processing.Processors;

internal class SyncProcessingProcessor : ISyncQueueProcessor
{
    public string Name => "Generic Sync Processing";
    /// <summary>
    /// The same SyncProcessing.QueueAction value that ToQueuedItem sets and that the re-queued
    /// items below are given.
    /// </summary>
    public string Action => SyncProcessing.QueueAction;

    private readonly ILogger<SyncProcessingProcessor> _logger;
    private readonly ISyncProcessingService _syncProcessingService;
    private readonly ISyncQueueService _syncQueueService;
    private readonly ISyncProcessingStorageService _syncProcessingStorageService;

    public SyncProcessingProcessor(
        ISyncProcessingService syncProcessingService,
        ISyncQueueService syncQueueService,
        ILogger<SyncProcessingProcessor> logger,
        ISyncProcessingStorageService syncProcessingStorageService)
    {
        _syncProcessingService = syncProcessingService;
        _syncQueueService = syncQueueService;
        _logger = logger;
        _syncProcessingStorageService = syncProcessingStorageService;
    }


    public async Task<Attempt<QueueProcessingResult>> Process(QueuedItem item)
    {
        if (item == null)
            return Attempt.Fail(new QueueProcessingResult("Error")
            {
                Error = new SyncErrorView()
                {
                    Action = "",
                    StepName = "",
                    Message = "no item passed to queue"
                }
            });

        var request = JsonConvert.DeserializeObject<SyncProcessingRequest>(item.Data);

        var result = await _syncProcessingService.Process(request);

        // A null result or Success false fails the item and enqueues nothing further; the error
        // view names the action and step from the request where present.
        if (result == null || result.Success is false)
        {
            _logger.LogWarning("Error processing request {error}", result?.Message);

            return Attempt.Fail(new QueueProcessingResult("Error")
            {
                Error = new SyncErrorView()
                {
                    Action = request?.Action?.Alias ?? "",
                    StepName = request?.Action?.Step ?? "",
                    Message = "Error in request" + result?.Message
                }
            });
        }


        // we have (some) data to save, so we do that here.
        if (result.Results.Count > 0)
        {
            // The storage key joins action alias, step and page, e.g. alias "report", step
            // "changes", page 2 gives "report_changes_2", so each pass stores under its own key.
            await _syncProcessingStorageService.SaveToStorage(result.Id, $"{request.Action.Alias}_{request.Action.Step}_{request.Action.Page}",
                result.Results);
        }


        // A complete run only logs here; because nothing is enqueued, the chain ends.
        if (result.Complete)
        {
            _logger.LogInformation("Processing request {id} has completed", item.ReferenceKey);
        }
        else
        {
            // build a new request, and stick it in the queue.

            var newRequest = new SyncProcessingRequest
            {
                Id = result.Id,
                Action = result.Next,
                Strategy = request.Strategy,
                Title = request.Title,
                User = request.User,
                Source = request.Source,
                Options = result.Options,
            };

            // The new item keeps the original ReferenceKey, Name, User and Priority so every pass
            // of a run shares them, while Submitted is reset to now.
            _syncQueueService.Enqueue(new QueuedItem()
            {
                Action = Action,
                Data = JsonConvert.SerializeObject(newRequest),
                Interactive = item.Interactive,
                Name = item.Name,
                ReferenceKey = item.ReferenceKey,
                Priority = item.Priority,
                User = item.User,
                Submitted = DateTime.Now
            });
        }

        // Complete comes from the response and Scheduled is always false here; the message is the
        // one returned by the processing service.
        return Attempt.Succeed(new QueueProcessingResult(result.Message)
        {
            Complete = result.Complete,
            Scheduled = false
        });
    }
}
