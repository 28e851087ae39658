using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using uSync.BackOffice;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core.Queue.Controllers;

/// <summary>
/// Controller for managing the queue and getting status
/// </summary>
[PluginController("uSync")]
public class uSyncQueueApiController : UmbracoAuthorizedJsonController
{
    private readonly ISyncLogHistoryService _syncLogHistoryService;
    private readonly ISyncQueueService _syncQueueService;
    private readonly ISyncLogEntryService _syncLogEntryService;
    private readonly ILogger<uSyncQueueApiController> _logger;

    /// <summary>
    ///  create a new instance
    /// </summary>
    public uSyncQueueApiController(
        ISyncLogHistoryService syncLogHistoryService,
        ISyncQueueService syncQueueService,
        ISyncLogEntryService syncLogEntryService,
        ILogger<uSyncQueueApiController> logger)
    {
        _syncLogHistoryService = syncLogHistoryService;
        _syncQueueService = syncQueueService;
        _syncLogEntryService = syncLogEntryService;
        _logger = logger;
    }

    /// <summary>
    ///  Returns the version of the api.
    /// </summary>
    [HttpGet]
    public string GetApi()
    {
        // Clients can call this to check which API version they are talking to.
        return "2.0";
    }

    /// <summary>
    ///  Actions that have been recorded for a specific job
    /// </summary>
    [HttpGet]
    public IEnumerable<uSyncAction> GetActions(Guid id)
        => _syncLogHistoryService.GetQueuedActions(id);

    /// <summary>
    /// Get the queued items
    /// </summary>
    /// <param name="page"></param>
    /// <returns></returns>
    [HttpGet]
    public PagedResult<QueuedItem> GetItems(int page)
        => _syncQueueService.List(page, 10);

    /// <summary>
    ///  Clear the internal queue
    /// </summary>
    [HttpPost]
    public void ClearInternal()
    => _syncQueueService.Clear();

    /// <summary>
    /// Get the log entries
    /// </summary>
    [HttpGet]
    public PagedResult<SyncLogEntry> GetEntries(int page)
        => _syncLogEntryService.GetAllPaged(page, 10);

    /// <summary>
    /// Get the log entries
    /// </summary>
    [HttpGet]
    public PagedResult<SyncLogEntry> GetEntriesByStatus(int page, LogEntrtyStatus status)
        => _syncLogEntryService.PagedByStatus(status, page, 10);

    /// <summary>
    /// Get the log entries
    /// </summary>
    [HttpGet]
    public PagedResult<SyncLogEntry> GetEntriesByStatusRange(int page, LogEntrtyStatus from, LogEntrtyStatus to)
        => _syncLogEntryService.PagedByStatusRange(from, to, page, 10);

    /// <summary>
    ///  Actions that have been recorded for a specific job
    /// </summary>
    [HttpGet]
    public IEnumerable<uSyncAction> GetEntryHistory(Guid id)
        => _syncLogHistoryService.GetQueuedActions(id);

    /// <summary>
    /// Delete a sync log entry and queued item
    /// </summary>
    [HttpDelete]
    public void DeleteEntry(int id)
    {
        // Errors are logged with the id and then rethrown, so the caller still sees the failure.
        try
        {
            var entry = _syncLogEntryService.Get(id);
            if (entry == null) throw new ArgumentException($"No Job with Id {id} found");
            // The entry is read first because its reference key is needed to remove the queued
            // item and history after the row is gone.
            _syncLogEntryService.Delete(id);
            _syncQueueService.Delete(entry.ReferenceKey);
            _syncLogHistoryService.DeleteHistory(entry.ReferenceKey);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to delete job {id}", id);
            throw;
        }
    }

    /// <summary>
    /// Move a log entry into the queue ready to be re-processed.
    /// </summary>
    [HttpPost]
    public void ProcessEntry(int id)
    {
        try
        {
            var entry = _syncLogEntryService.Get(id);
            if (entry == null) throw new ArgumentException($"No Entry with Id {id} found");

            // The item is taken off the queue and added again with the minimum scheduled date so
            // it is due at once; if it is not on the queue an error is thrown.
            var item = _syncQueueService.Dequeue(entry.ReferenceKey, true);
            if (item == null) throw new ArgumentException("No Entry on internal queue");
            item.Scheduled = uSyncExpansions.Queue.ScheduledMinDate;
            _syncQueueService.Enqueue(item);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to process entry {id}", id);
            throw;
        }
    }
}
