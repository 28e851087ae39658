// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.DatabaseModelDefinitions.SystemMethods (Infrastructure is not served on NuGet):
// database functions a column default can name.
namespace Umbraco.Cms.Infrastructure.Persistence.DatabaseModelDefinitions;

public enum SystemMethods
{
    CurrentDateTime,
}
