// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Persistence.SqlSyntax (Infrastructure is not served on NuGet) and the
// SQLite syntax provider: the table checks and CREATE TABLE statements migrations run on SQLite.
using System.Globalization;
using System.Reflection;
using System.Text;
using NPoco;
using Umbraco.Cms.Infrastructure.Persistence.DatabaseAnnotations;
using Umbraco.Cms.Infrastructure.Persistence.DatabaseModelDefinitions;

namespace Umbraco.Cms.Infrastructure.Persistence.SqlSyntax;

public class SqliteSyntaxProvider
{
    /// <summary>True when a table of that name exists (SQLite names are case-insensitive).</summary>
    public bool DoesTableExist(IDatabase database, string tableName)
        => database.ExecuteScalar<long>(
            "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @0 COLLATE NOCASE",
            tableName) > 0;

    /// <summary>
    /// CREATE TABLE for a DTO: its NPoco table name and columns, the primary key from
    /// [PrimaryKeyColumn] (or NPoco's [PrimaryKey]), NOT NULL unless [NullSetting(Null)], and
    /// defaults from [Constraint].
    /// </summary>
    public string FormatCreateTable(IDatabaseType databaseType, PocoData pocoData)
    {
        var tableName = pocoData.TableInfo.TableName;
        var columns = pocoData.Columns.Values.Where(x => !x.ResultColumn && !x.ComputedColumn).ToList();
        if (columns.Count == 0)
        {
            throw new InvalidOperationException($"{pocoData.Type.Name} has no columns.");
        }

        var keyColumns = columns.Where(x => Attribute<PrimaryKeyColumnAttribute>(x) != null).ToList();
        if (keyColumns.Count == 0 && !string.IsNullOrEmpty(pocoData.TableInfo.PrimaryKey))
        {
            var names = pocoData.TableInfo.PrimaryKey.Split(',', StringSplitOptions.TrimEntries);
            keyColumns = columns.Where(x => names.Contains(x.ColumnName, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        // AUTOINCREMENT goes on the column itself; SQLite allows it only on a single INTEGER key.
        var autoIncrementKey = keyColumns.Count == 1
            && (Attribute<PrimaryKeyColumnAttribute>(keyColumns[0])?.AutoIncrement ?? pocoData.TableInfo.AutoIncrement)
            ? keyColumns[0]
            : null;

        var definitions = new List<string>();
        foreach (var column in columns)
        {
            var sb = new StringBuilder();
            sb.Append(databaseType.EscapeSqlIdentifier(column.ColumnName)).Append(' ');

            if (column == autoIncrementKey)
            {
                if (ColumnType(column) != "INTEGER")
                {
                    throw new NotSupportedException($"Auto-increment key {column.ColumnName} must be an integer.");
                }

                sb.Append("INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT");
                definitions.Add(sb.ToString());
                continue;
            }

            sb.Append(ColumnType(column));

            var nullable = Attribute<NullSettingAttribute>(column)?.NullSetting == NullSettings.Null
                && !keyColumns.Contains(column);
            sb.Append(nullable ? " NULL" : " NOT NULL");

            var constraint = Attribute<ConstraintAttribute>(column);
            if (constraint?.Default != null)
            {
                sb.Append(" DEFAULT ").Append(FormatDefault(constraint.Default));
            }

            definitions.Add(sb.ToString());
        }

        if (autoIncrementKey == null && keyColumns.Count > 0)
        {
            definitions.Add(
                $"CONSTRAINT {databaseType.EscapeSqlIdentifier("PK_" + tableName)} PRIMARY KEY ("
                + string.Join(", ", keyColumns.Select(x => databaseType.EscapeSqlIdentifier(x.ColumnName)))
                + ")");
        }

        return $"CREATE TABLE {databaseType.EscapeTableName(tableName)} (\n    "
            + string.Join(",\n    ", definitions)
            + "\n)";
    }

    private static T? Attribute<T>(PocoColumn column)
        where T : Attribute
        => column.MemberInfoData?.MemberInfo.GetCustomAttribute<T>(true);

    /// <summary>The SQLite storage type for a column's .NET type (text compares case-insensitively, like SQL Server).</summary>
    private static string ColumnType(PocoColumn column)
    {
        var type = column.MemberInfoData.MemberType;
        type = Nullable.GetUnderlyingType(type) ?? type;

        if (type.IsEnum || type == typeof(int) || type == typeof(long) || type == typeof(short)
            || type == typeof(byte) || type == typeof(bool))
        {
            return "INTEGER";
        }

        if (type == typeof(string) || type == typeof(Guid))
        {
            return "TEXT COLLATE NOCASE";
        }

        if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
        {
            return "TEXT";
        }

        if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
        {
            return "REAL";
        }

        if (type == typeof(byte[]))
        {
            return "BLOB";
        }

        throw new NotSupportedException($"No SQLite column type for {type.Name} ({column.ColumnName}).");
    }

    private static string FormatDefault(object value) => value switch
    {
        SystemMethods.CurrentDateTime => "CURRENT_TIMESTAMP",
        string text => "'" + text.Replace("'", "''") + "'",
        bool flag => flag ? "1" : "0",
        Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
        IFormattable number => "(" + number.ToString(null, CultureInfo.InvariantCulture) + ")",
        _ => throw new NotSupportedException($"No SQLite default for {value.GetType().Name}."),
    };
}
