/*
 * Adds log-entry lookups to the generic repository: pages filtered by one status or by a from-to
 * status range, a lookup by reference Guid that may return null, and entries older than a given
 * number of days.
 */
using Umbraco.Cms.Core.Models;

using uSync.Expansions.Core.Persistance;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Persistence.Models;

namespace uSync.Expansions.Core.Queue.Persistence;

public interface ISyncLogEntryRepository
    : ISyncReposistory<SyncLogEntryDto, SyncLogEntry>
{
    PagedResult<SyncLogEntry> GetPagedByStatus(LogEntrtyStatus status, int page, int pageSize);
    PagedResult<SyncLogEntry> GetPagedByStatusRange(LogEntrtyStatus from, LogEntrtyStatus to, int page, int pageSize);

    SyncLogEntry? GetByReference(Guid referenceKey);

    IEnumerable<SyncLogEntry> GetOldEntries(int daysOld);
}
