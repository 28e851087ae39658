// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations (Infrastructure is not served on NuGet):
// marks the primary key column of a DTO for Create.Table.
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class PrimaryKeyColumnAttribute : Attribute
{
    /// <summary>Whether the database numbers new rows (default true, as in Umbraco).</summary>
    public bool AutoIncrement { get; set; } = true;

    /// <summary>Whether the key is clustered (default true); SQLite has no such choice, so it is not used.</summary>
    public bool Clustered { get; set; } = true;
}
