// Part of the stand-in for Umbraco 13's SQLite persistence (Umbraco.Cms.Persistence.Sqlite, not served on NuGet):
// NPoco's SQLite database type, storing Guids as text the way Umbraco's SQLite provider does.
using NPoco.DatabaseTypes;

namespace Umbraco.Cms.Infrastructure.Persistence;

public class SqliteUmbracoDatabaseType : SQLiteDatabaseType
{
    public override object MapParameterValue(object value)
        => value is Guid guid ? guid.ToString("D") : base.MapParameterValue(value);
}
