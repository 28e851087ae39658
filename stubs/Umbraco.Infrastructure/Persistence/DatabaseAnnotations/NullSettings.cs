// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations.NullSettings (Infrastructure is not served on NuGet).
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

public enum NullSettings
{
    Null,
    NotNull,
}
