// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations (Infrastructure is not served on NuGet):
// asks Create.Table for a special column type; on SQLite every text column is TEXT already.
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class SpecialDbTypeAttribute : Attribute
{
    public SpecialDbTypeAttribute(SpecialDbTypes databaseType) => DatabaseType = databaseType;

    public SpecialDbTypes DatabaseType { get; }
}
