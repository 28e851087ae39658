// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.UmbracoDatabase (Infrastructure is not served on NuGet):
// an NPoco Database on one SQLite connection (Microsoft.Data.Sqlite), with the busy timeout set on
// every connection it opens and the SelectTop limit moved to the end of each command.
using System.Data.Common;
using System.Text.RegularExpressions;
using NPoco;

namespace Umbraco.Cms.Infrastructure.Persistence;

public partial class UmbracoDatabase : Database, IUmbracoDatabase
{
    /// <summary>Marks the LIMIT that the SelectTop helper appends, so it can be moved to the end.</summary>
    internal const string SelectTopMarker = "/*SelectTop*/";

    private readonly int _busyTimeoutMilliseconds;

    public UmbracoDatabase(
        string connectionString,
        DatabaseType databaseType,
        DbProviderFactory providerFactory,
        IMapperCollection mappers,
        IPocoDataFactory pocoDataFactory,
        int busyTimeoutMilliseconds)
        : base(connectionString, databaseType, providerFactory)
    {
        Mappers = mappers;
        PocoDataFactory = pocoDataFactory;
        _busyTimeoutMilliseconds = busyTimeoutMilliseconds;
    }

    protected override DbConnection OnConnectionOpened(DbConnection conn)
    {
        // SQLite itself waits this long for a lock held by another connection instead of failing.
        using var command = conn.CreateCommand();
        command.CommandText = $"PRAGMA busy_timeout = {_busyTimeoutMilliseconds};";
        command.ExecuteNonQuery();
        return base.OnConnectionOpened(conn);
    }

    protected override void OnExecutingCommand(DbCommand cmd)
    {
        cmd.CommandText = MoveSelectTopToEnd(cmd.CommandText);
        base.OnExecutingCommand(cmd);
    }

    /// <summary>
    /// SQLite only takes LIMIT at the end of a SELECT; the SelectTop helper may be called before
    /// ORDER BY or WHERE, so its marked LIMIT line is taken out and put at the end.
    /// </summary>
    internal static string MoveSelectTopToEnd(string sql)
    {
        if (!sql.Contains(SelectTopMarker, StringComparison.Ordinal))
        {
            return sql;
        }

        var match = SelectTopLine().Match(sql);
        if (!match.Success)
        {
            return sql;
        }

        var rest = sql.Remove(match.Index, match.Length).TrimEnd();
        return rest + "\n" + match.Value.Trim();
    }

    [GeneratedRegex(@"(?m)^\s*/\*SelectTop\*/ LIMIT \d+\s*$\n?")]
    private static partial Regex SelectTopLine();
}
