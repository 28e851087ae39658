// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations.SpecialDbTypes (Infrastructure is not served on NuGet).
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;

public enum SpecialDbTypes
{
    NVARCHARMAX,
}
