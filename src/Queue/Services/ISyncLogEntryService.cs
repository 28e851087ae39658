/*
 * Service over sync log entries that adds entries and looks them up by reference. It can add an
 * entry and optionally queue its item, update status with an optional message and scheduled date,
 * page by one status or a range, delete by ids, and find entries older than a number of days.
 */
using Umbraco.Cms.Core.Models;

using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Queue.Services;

public interface ISyncLogEntryService :
    ISyncService<SyncLogEntry>
{
    void AddEntry(SyncLogEntry entry);
    SyncLogEntry? GetByReference(Guid reference);
    bool AddAndQueue(QueuedItem item, LogEntrtyStatus initialStatus, bool addToQueue);
    void UpdateStatus(Guid referenceKey, LogEntrtyStatus status, string? message = null, DateTime? scheduledDate = default);

    PagedResult<SyncLogEntry> PagedByStatus(LogEntrtyStatus status, int page, int pageSize);
    PagedResult<SyncLogEntry> PagedByStatusRange(LogEntrtyStatus from, LogEntrtyStatus to, int page, int pageSize);

    void Delete(int[] ids);

    IEnumerable<SyncLogEntry> GetOldEntries(int daysOld);
}
