// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.IUmbracoDatabaseFactory (Infrastructure is not served on NuGet):
// makes the databases root scopes use, and holds the shared SQL context.
namespace Umbraco.Cms.Infrastructure.Persistence;

public interface IUmbracoDatabaseFactory
{
    /// <summary>The SQL context shared by every database of this factory.</summary>
    ISqlContext SqlContext { get; }

    /// <summary>A new database on its own (not yet opened) connection.</summary>
    IUmbracoDatabase CreateDatabase();
}
