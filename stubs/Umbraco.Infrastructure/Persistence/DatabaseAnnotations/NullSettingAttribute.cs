// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations (Infrastructure is not served on NuGet):
// whether Create.Table makes a column nullable; columns without it are NOT NULL.
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public class NullSettingAttribute : Attribute
{
    public NullSettings NullSetting { get; set; }
}
