/*
 * NPoco row type for the uSyncRestore table. The restore migration creates the table, and the
 * repository maps each row to and from RestorePoint.
 */
using System;

using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

namespace uSync.Expansions.Core.Restore.Persistence.Models;

[NPoco.TableName(RestoreTableName)]
[NPoco.PrimaryKey("id", AutoIncrement = true)]
public class RestorePointDto
{
    /// <summary>
    /// The table attribute, the migration's existence check and the repository all use this one
    /// constant.
    /// </summary>
    public const string RestoreTableName = "uSyncRestore";

    /// <summary>
    /// The auto-increment id is the primary key, while the Guid Key is stored separately in the
    /// restoreKey column.
    /// </summary>
    [NPoco.Column("id")]
    [PrimaryKeyColumn(AutoIncrement = true)]
    public int Id { get; set; }

    [NPoco.Column("restoreKey")]
    public Guid Key { get; set; }

    [NPoco.Column("machineId")]
    public string? MachineId { get; set; }

    [NPoco.Column("machineName")]
    public string? MachineName { get; set; }

    [NPoco.Column("name")]
    public string? Name { get; set; }

    [NPoco.Column("action")]
    public string? Action { get; set; }

    [NPoco.Column("user")]
    public string? User { get; set; }

    [NPoco.Column("Created")]
    public DateTime Created { get; set; }
}
