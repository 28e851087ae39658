// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.ISqlContext (Infrastructure is not served on NuGet):
// what SQL builders need to know about the database, and the start of a new Sql<ISqlContext>.
using NPoco;

namespace Umbraco.Cms.Infrastructure.Persistence;

public interface ISqlContext
{
    /// <summary>The NPoco database type (SQLite here).</summary>
    IDatabaseType DatabaseType { get; }

    /// <summary>The factory mapping DTO types to tables and columns.</summary>
    IPocoDataFactory PocoDataFactory { get; }

    /// <summary>Starts an empty SQL statement bound to this context.</summary>
    Sql<ISqlContext> Sql();
}
