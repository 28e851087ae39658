/*
 * NPoco row mapping for the queue table, where each property is bound to a named column. The id is
 * an auto-increment key and the data payload is a nullable, unbounded text column.
 * uSyncQueueRepository converts QueuedItem models to and from these rows.
 */
using NPoco;

using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

namespace uSync.Expansions.Core.Queue.Persistence.Models;

[TableName(uSyncExpansions.Queue.QueueTable)]
[PrimaryKey("id", AutoIncrement = true)]
public class QueuedItemDto
{
    [Column("id")]
    [PrimaryKeyColumn(AutoIncrement = true)]
    public int Id { get; set; }

    [Column("referenceKey")]
    public Guid ReferenceKey { get; set; }

    [Column("user")]
    public string User { get; set; }

    [Column("action")]
    public string Action { get; set; }

    [Column("name")]
    public string Name { get; set; }

    [Column("submitted")]
    public DateTime Submitted { get; set; }

    [Column("priority")]
    public int Priority { get; set; }

    [Column("interactive")]
    public bool Interactive { get; set; }

    [Column("data")]
    [NullSetting(NullSetting = NullSettings.Null)]
    [SpecialDbType(SpecialDbTypes.NVARCHARMAX)]
    public string Data { get; set; }

    /// <summary>
    /// New rows start at the queue's ScheduledMinDate, not DateTime.MinValue; the repository's
    /// ConvertToDTO makes the same substitution.
    /// </summary>
    [Column("scheduled")]
    public DateTime Scheduled { get; set; } = uSyncExpansions.Queue.ScheduledMinDate;
}
