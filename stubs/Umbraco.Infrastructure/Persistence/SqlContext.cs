// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.SqlContext (Infrastructure is not served on NuGet).
using NPoco;

namespace Umbraco.Cms.Infrastructure.Persistence;

public class SqlContext : ISqlContext
{
    public SqlContext(IDatabaseType databaseType, IPocoDataFactory pocoDataFactory, IDatabase expressionDatabase)
    {
        DatabaseType = databaseType;
        PocoDataFactory = pocoDataFactory;
        ExpressionDatabase = expressionDatabase;
    }

    public IDatabaseType DatabaseType { get; }

    public IPocoDataFactory PocoDataFactory { get; }

    /// <summary>
    /// A database that is never opened: NPoco's expression translator needs an IDatabase for the
    /// database type, the mappers and the POCO data, not a connection.
    /// </summary>
    internal IDatabase ExpressionDatabase { get; }

    public Sql<ISqlContext> Sql() => new(this);
}
