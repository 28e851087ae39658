// Stand-in for Umbraco 13's migration expression builders (Umbraco.Cms.Infrastructure.Migrations.Expressions.Create,
// not served on NuGet): Create.Table<TDto>().Do() runs the CREATE TABLE built from the DTO's attributes.
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Infrastructure.Persistence.SqlSyntax;

namespace Umbraco.Cms.Infrastructure.Migrations.Expressions;

public class CreateBuilder
{
    private readonly IMigrationContext _context;
    private readonly SqliteSyntaxProvider _sqlSyntax;

    internal CreateBuilder(IMigrationContext context, SqliteSyntaxProvider sqlSyntax)
    {
        _context = context;
        _sqlSyntax = sqlSyntax;
    }

    /// <summary>
    /// A table from a DTO. The primary key is part of CREATE TABLE on SQLite, so it is made either way;
    /// withoutKeysAndIndexes would only leave out foreign keys and indexes, which the stand-in does not build.
    /// </summary>
    public CreateTableBuilder Table<TDto>(bool withoutKeysAndIndexes = false)
        => new(_context, _sqlSyntax, typeof(TDto));
}

public class CreateTableBuilder
{
    private readonly IMigrationContext _context;
    private readonly SqliteSyntaxProvider _sqlSyntax;
    private readonly Type _dtoType;

    internal CreateTableBuilder(IMigrationContext context, SqliteSyntaxProvider sqlSyntax, Type dtoType)
    {
        _context = context;
        _sqlSyntax = sqlSyntax;
        _dtoType = dtoType;
    }

    /// <summary>Executes the statement.</summary>
    public void Do()
    {
        var database = _context.Database;
        var sql = _sqlSyntax.FormatCreateTable(database.DatabaseType, database.PocoDataFactory.ForType(_dtoType));
        _context.Logger.LogInformation("Migration plan {Plan}: creating table for {Dto}", _context.Plan.Name, _dtoType.Name);
        database.Execute(sql);
    }
}
