// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations (Infrastructure is not served on NuGet):
// a column default for Create.Table: a value, or a SystemMethods member.
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class ConstraintAttribute : Attribute
{
    public object? Default { get; set; }
}
