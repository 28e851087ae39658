/*
 * NPoco row mapping for the sync log table, read and written by uSyncLogEntryRepository. Completed
 * and Data may be null. Status keeps the log status as a plain integer.
 */
using NPoco;

using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

namespace uSync.Expansions.Core.Queue.Persistence.Models;

/// <summary>
/// With ExplicitColumns, NPoco maps only the properties marked with Column, so any new property
/// needs that attribute to be stored.
/// </summary>
[TableName(uSyncExpansions.Queue.LogTable)]
[PrimaryKey("id", AutoIncrement = true)]
[ExplicitColumns]
public class SyncLogEntryDto
{
    [Column("id")]
    [PrimaryKeyColumn(AutoIncrement = true)]
    public int Id { get; set; }

    [Column("referenceKey")]
    public Guid ReferenceKey { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("user")]
    public string User { get; set; }

    [Column("submitted")]
    public DateTime Submitted { get; set; }

    [Column("completed"), NullSetting(NullSetting = NullSettings.Null)]
    public DateTime? Completed { get; set; }

    [Column("message")]
    public string Message { get; set; }

    [Column("changes")]
    public int Changes { get; set; }

    /// <summary>
    /// Holds the integer value of LogEntrtyStatus; range queries compare these integers, so the
    /// numeric order of the enum values decides which entries fall in a range.
    /// </summary>
    [Column("status")]
    public int Status { get; set; }

    [Column("messageType")]
    public string MessageType { get; set; }

    [Column("data"), NullSetting(NullSetting = NullSettings.Null), SpecialDbType(SpecialDbTypes.NVARCHARMAX)]
    public string Data { get; set; }

    [Column("scheduled")]
    public DateTime Scheduled { get; set; } = uSyncExpansions.Queue.ScheduledMinDate;
}
