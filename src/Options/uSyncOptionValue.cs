using NPoco;

using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;
using Umbraco.Cms.Infrastructure.Persistence.DatabaseModelDefinitions;

using SqlSyntax = Umbraco.Cms.Infrastructure.Persistence.SqlSyntax;

namespace uSync.Expansions.Core.Options;

/// <summary>
///  Stores a name/value pair as part of the uSync options.
/// </summary>
[TableName(uSyncOptions.TableName)]
[PrimaryKey("key", AutoIncrement = false)]
[ExplicitColumns]
public class uSyncOptionValue
{
    /// <summary>
    ///  The key for the option.
    /// </summary>
    [Column("key")]
    [PrimaryKeyColumn(AutoIncrement = false, Clustered = true)]
    public string Key { get; set; } = null!;


    /// <summary>
    ///  the value of the option
    /// </summary>
    /// <remarks>
    ///  stored as nvarchar(max) so we can store serialized items for pending items.
    /// </remarks>
    [Column("Value")]
    [NullSetting(NullSetting = NullSettings.Null)]
    [SpecialDbType(SpecialDbTypes.NVARCHARMAX)]
    // default nvarchar(max)
    public string Value { get; set; } = null!;

    /// <summary>
    ///  The date / time the item was last updated.
    /// </summary>
    [Column("Updated")]
    [Constraint(Default = SystemMethods.CurrentDateTime)]
    public DateTime Updated { get; set; }
}
