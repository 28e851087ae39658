// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.UmbracoDatabaseFactory (Infrastructure is not served on NuGet):
// databases on one SQLite file through Microsoft.Data.Sqlite and NPoco's SQLite database type.
using Microsoft.Data.Sqlite;
using NPoco;

namespace Umbraco.Cms.Infrastructure.Persistence;

public class UmbracoDatabaseFactory : IUmbracoDatabaseFactory, IDisposable
{
    private readonly string _connectionString;
    private readonly int _busyTimeoutMilliseconds;
    private readonly SqliteUmbracoDatabaseType _databaseType = new();
    private readonly MapperCollection _mappers;
    private readonly PocoDataFactory _pocoDataFactory;

    /// <param name="connectionString">A Microsoft.Data.Sqlite connection string naming a database file.</param>
    public UmbracoDatabaseFactory(string connectionString)
    {
        var builder = new SqliteConnectionStringBuilder(connectionString);
        if (string.IsNullOrWhiteSpace(builder.DataSource))
        {
            throw new ArgumentException("The connection string has no Data Source.", nameof(connectionString));
        }

        _connectionString = builder.ConnectionString;
        // "Default Timeout" (seconds, 30 unless set) is how long a command waits for a lock.
        _busyTimeoutMilliseconds = builder.DefaultTimeout * 1000;

        _mappers = new MapperCollection { new SqliteValueMapper() };
        _pocoDataFactory = new PocoDataFactory(_mappers);
        SqlContext = new SqlContext(_databaseType, _pocoDataFactory, NewDatabase());

        UseWriteAheadLog();
    }

    public ISqlContext SqlContext { get; }

    public IUmbracoDatabase CreateDatabase() => NewDatabase();

    /// <summary>Closes the pooled connections, so the database file can be removed once the host is gone.</summary>
    public void Dispose()
    {
        using var connection = new SqliteConnection(_connectionString);
        SqliteConnection.ClearPool(connection);
        GC.SuppressFinalize(this);
    }

    private UmbracoDatabase NewDatabase()
        => new(_connectionString, _databaseType, SqliteFactory.Instance, _mappers, _pocoDataFactory, _busyTimeoutMilliseconds);

    /// <summary>
    /// Write-ahead logging lets readers on other connections go on while a scope holds the write lock.
    /// The setting is kept in the database file, so it is set once here.
    /// </summary>
    private void UseWriteAheadLog()
    {
        using var connection = new SqliteConnection(_connectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA journal_mode = WAL;";
        command.ExecuteNonQuery();
    }
}
