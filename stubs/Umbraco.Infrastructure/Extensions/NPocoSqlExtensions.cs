// Stand-in for Umbraco 13's Umbraco.Extensions.NPocoSqlExtensions (Infrastructure is not served on NuGet): the SQL builder
// helpers the repositories call. Each appends to the same Sql instance and returns it; values go in as parameters
// (expressions are translated by NPoco's own DefaultSqlExpression).
using System.Linq.Expressions;
using NPoco;
using NPoco.Expressions;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Extensions;

public static class NPocoSqlExtensions
{
    /// <summary>SELECT *</summary>
    public static Sql<ISqlContext> SelectAll(this Sql<ISqlContext> sql)
        => sql.Select("*");

    /// <summary>SELECT COUNT(*)</summary>
    public static Sql<ISqlContext> SelectCount(this Sql<ISqlContext> sql)
        => sql.Select("COUNT(*)");

    /// <summary>FROM the DTO's table.</summary>
    public static Sql<ISqlContext> From<TDto>(this Sql<ISqlContext> sql)
        => sql.From(TableName<TDto>(sql));

    /// <summary>DELETE FROM the DTO's table (follow it with Where).</summary>
    public static Sql<ISqlContext> Delete<TDto>(this Sql<ISqlContext> sql)
        => sql.Append("DELETE FROM " + TableName<TDto>(sql));

    /// <summary>WHERE from an expression on the DTO; consecutive ones are joined with AND.</summary>
    public static Sql<ISqlContext> Where<TDto>(this Sql<ISqlContext> sql, Expression<Func<TDto, bool>> predicate)
    {
        var expression = new DefaultSqlExpression<TDto>(ExpressionDatabase(sql), false);
        expression.Where(predicate);
        return sql.Append(expression.Context.ToWhereStatement(), expression.Context.Params);
    }

    /// <summary>ORDER BY a DTO member's column; consecutive ones are joined with a comma.</summary>
    public static Sql<ISqlContext> OrderBy<TDto>(this Sql<ISqlContext> sql, Expression<Func<TDto, object?>> field)
        => sql.OrderBy(ColumnName(sql, field));

    /// <summary>ORDER BY the DTO members' columns, each descending.</summary>
    public static Sql<ISqlContext> OrderByDescending<TDto>(this Sql<ISqlContext> sql, params Expression<Func<TDto, object?>>[] fields)
        => sql.OrderBy(fields.Select(x => (object)(ColumnName(sql, x) + " DESC")).ToArray());

    /// <summary>ORDER BY raw column names (e.g. "table.column"), each descending.</summary>
    public static Sql<ISqlContext> OrderByDescending(this Sql<ISqlContext> sql, params object[] fields)
        => sql.OrderBy(fields.Select(x => (object)(x + " DESC")).ToArray());

    /// <summary>
    /// At most count rows. SQLite takes LIMIT only at the end, so the marked LIMIT is moved there
    /// when the command runs (see UmbracoDatabase), wherever in the chain this was called.
    /// </summary>
    public static Sql<ISqlContext> SelectTop(this Sql<ISqlContext> sql, int count)
        => sql.Append($"{UmbracoDatabase.SelectTopMarker} LIMIT {count}");

    private static string TableName<TDto>(Sql<ISqlContext> sql)
    {
        var tableName = sql.SqlContext.PocoDataFactory.ForType(typeof(TDto)).TableInfo.TableName;
        return sql.SqlContext.DatabaseType.EscapeTableName(tableName);
    }

    /// <summary>"table"."column" for the member the expression reads (x => x.Member, boxed or not).</summary>
    private static string ColumnName<TDto>(Sql<ISqlContext> sql, Expression<Func<TDto, object?>> field)
    {
        var body = field.Body;
        while (body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } unary)
        {
            body = unary.Operand;
        }

        if (body is not MemberExpression { Expression: ParameterExpression } member)
        {
            throw new NotSupportedException($"Only a DTO member can be ordered by, not {field.Body}.");
        }

        var pocoData = sql.SqlContext.PocoDataFactory.ForType(typeof(TDto));
        var column = pocoData.Columns.Values.FirstOrDefault(x => x.MemberInfoData?.MemberInfo.Name == member.Member.Name)
            ?? throw new InvalidOperationException($"{typeof(TDto).Name}.{member.Member.Name} is not a mapped column.");

        var databaseType = sql.SqlContext.DatabaseType;
        return databaseType.EscapeTableName(pocoData.TableInfo.TableName) + "." + databaseType.EscapeSqlIdentifier(column.ColumnName);
    }

    private static IDatabase ExpressionDatabase(Sql<ISqlContext> sql)
        => (sql.SqlContext as SqlContext)?.ExpressionDatabase
            ?? throw new NotSupportedException("Expressions need the stand-in SqlContext.");
}
