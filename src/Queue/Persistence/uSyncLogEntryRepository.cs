/*
 * Reads and maps rows of the sync log table on top of SyncReposistoryBase, which supplies
 * GetBaseQuery, GetPaged, Database and tableName. Each query starts from the base query and adds a
 * filter. It then fetches all matching rows, the first one, or one page sorted by GetBaseSort.
 * ConvertToDTO and ConvertToModel copy the fields one by one, turning Status between the enum and
 * its integer column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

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
///  Set of operations that interact with the audit log table
/// </summary>
internal class uSyncLogEntryRepository : SyncReposistoryBase<SyncLogEntryDto, SyncLogEntry>, ISyncLogEntryRepository
{
    /// <summary>
    /// The table name passed to the base class is the same log table named on SyncLogEntryDto.
    /// </summary>
    public uSyncLogEntryRepository(IScopeAccessor scopeAccessor, ILogger<SyncReposistoryBase<SyncLogEntryDto, SyncLogEntry>> logger) : base(scopeAccessor, logger, uSyncExpansions.Queue.LogTable)
    { }
    public IEnumerable<SyncLogEntry> GetOldEntries(int daysOld)
    {
        // Uses local time. With daysOld of 30, only entries whose completed, scheduled and
        // submitted times are all earlier than 30 days ago match. An entry with a null completed
        // time fails the SQL comparison, so it is never returned.
        var cutoffDate = DateTime.Now.AddDays(-daysOld);
        var query = GetBaseQuery(false)
            .Where<SyncLogEntryDto>(x => (x.Completed < cutoffDate && x.Scheduled < cutoffDate && x.Submitted < cutoffDate));

        // Fetch loads every matching row first; the conversion to models runs lazily as the result
        // is enumerated.
        return Database.Fetch<SyncLogEntryDto>(query).Select(x => ConvertToModel(x));
    }

    public SyncLogEntry GetByReference(Guid referenceKey)
    {
        var query = GetBaseQuery(false)
            .Where<SyncLogEntryDto>(x => x.ReferenceKey == referenceKey);

        var entry = Database.FirstOrDefault<SyncLogEntryDto>(query);
        // Null when no row has the key; if several do, no ordering is applied, so whichever the
        // database returns first is used.
        if (entry == null) return null;
        return ConvertToModel(entry);
    }


    public PagedResult<SyncLogEntry> GetPagedByStatus(LogEntrtyStatus status, int page, int pageSize)
    {
        var sql = GetBaseQuery(false)
            .Where<SyncLogEntryDto>(x => x.Status == (int)status);
        // The return value is not used, so this relies on the ordering clauses being appended to
        // sql itself.
        GetBaseSort(sql);

        return GetPaged(page, pageSize, sql);
    }

    public PagedResult<SyncLogEntry> GetPagedByStatusRange(LogEntrtyStatus from, LogEntrtyStatus to, int page, int pageSize)
    {
        var sql = GetBaseQuery(false)
            .Where<SyncLogEntryDto>(x => x.Status >= (int)from && x.Status <= (int)to);
        GetBaseSort(sql);

        return GetPaged(page, pageSize, sql);
    }

    /// <summary>
    /// Newest scheduled time first, with ties broken by newest submitted time.
    /// </summary>
    protected override Sql GetBaseSort(Sql<ISqlContext> sql)
        => sql.OrderByDescending($"{tableName}.scheduled")
           .OrderByDescending($"{tableName}.submitted");

    protected override SyncLogEntryDto ConvertToDTO(SyncLogEntry model)
        => new()
        {
            Id = model.Id,
            ReferenceKey = model.ReferenceKey,
            Name = model.Name,
            MessageType = model.MessageType,

            Scheduled = model.Scheduled,
            Submitted = model.Submitted,
            Completed = model.Completed,
            User = model.User,
            Status = (int)model.Status,
            Message = model.Message,
            Changes = model.Changes,
            Data = model.Data,
        };

    /// <summary>
    /// The cast does not check the stored integer, so a number with no matching status becomes an
    /// unnamed enum value.
    /// </summary>
    protected override SyncLogEntry ConvertToModel(SyncLogEntryDto dto)
        => new()
        {
            Id = dto.Id,
            ReferenceKey = dto.ReferenceKey,
            Name = dto.Name,
            MessageType = dto.MessageType,

            Scheduled = dto.Scheduled,
            Submitted = dto.Submitted,
            Completed = dto.Completed,
            User = dto.User,
            Status = (LogEntrtyStatus)dto.Status,
            Message = dto.Message,
            Changes = dto.Changes,
            Data = dto.Data,
        };
}
