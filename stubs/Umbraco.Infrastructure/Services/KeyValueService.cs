// Stand-in for Umbraco 13's KeyValueService (Umbraco.Infrastructure, not served on NuGet): the real Core
// IKeyValueService on Umbraco's umbracoKeyValue table in the same database, each call in a scope.
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;

namespace Umbraco.Cms.Infrastructure.Services;

public class KeyValueService : IKeyValueService
{
    // Umbraco's table layout: key (primary key), value, updated.
    private const string CreateTableSql =
        "CREATE TABLE IF NOT EXISTS \"umbracoKeyValue\" ("
        + "\"key\" TEXT COLLATE NOCASE NOT NULL PRIMARY KEY, "
        + "\"value\" TEXT COLLATE NOCASE NULL, "
        + "\"updated\" TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP)";

    private readonly ICoreScopeProvider _scopeProvider;
    private readonly IScopeAccessor _scopeAccessor;

    public KeyValueService(ICoreScopeProvider scopeProvider, IScopeAccessor scopeAccessor)
    {
        _scopeProvider = scopeProvider;
        _scopeAccessor = scopeAccessor;
    }

    /// <summary>The stored value, or null when the key is not there.</summary>
    public string? GetValue(string key)
    {
        using var scope = _scopeProvider.CreateCoreScope(autoComplete: true);
        return Database().ExecuteScalar<string?>("SELECT \"value\" FROM \"umbracoKeyValue\" WHERE \"key\" = @0", key);
    }

    /// <summary>Adds the key or replaces its value.</summary>
    public void SetValue(string key, string value)
    {
        using var scope = _scopeProvider.CreateCoreScope(autoComplete: true);
        Database().Execute(
            "INSERT INTO \"umbracoKeyValue\" (\"key\", \"value\", \"updated\") VALUES (@0, @1, @2) "
            + "ON CONFLICT (\"key\") DO UPDATE SET \"value\" = excluded.\"value\", \"updated\" = excluded.\"updated\"",
            key, value, DateTime.Now);
    }

    public IReadOnlyDictionary<string, string?>? FindByKeyPrefix(string keyPrefix)
        => throw new NotSupportedException("Nothing in the add-on looks key-values up by prefix.");

    public void SetValue(string key, string originValue, string newValue)
        => throw new NotSupportedException("Nothing in the add-on sets key-values conditionally.");

    public bool TrySetValue(string key, string originValue, string newValue)
        => throw new NotSupportedException("Nothing in the add-on sets key-values conditionally.");

    /// <summary>The ambient scope's database, with the table made if this database has none yet.</summary>
    private IUmbracoDatabase Database()
    {
        var database = _scopeAccessor.AmbientScope!.Database;
        database.Execute(CreateTableSql);
        return database;
    }
}
