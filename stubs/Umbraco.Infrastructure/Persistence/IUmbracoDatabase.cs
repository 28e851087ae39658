// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.IUmbracoDatabase (Infrastructure is not served on NuGet):
// the NPoco database a scope hands out; the add-on uses only NPoco's own members.
using NPoco;

namespace Umbraco.Cms.Infrastructure.Persistence;

public interface IUmbracoDatabase : IDatabase
{
}
