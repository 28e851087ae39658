// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Migrations.MigrationBase (Infrastructure is not served on NuGet):
// one migration step, run by the migration plan executor inside a scope.
using Umbraco.Cms.Infrastructure.Migrations.Expressions;
using Umbraco.Cms.Infrastructure.Persistence.SqlSyntax;

namespace Umbraco.Cms.Infrastructure.Migrations;

public abstract class MigrationBase
{
    private static readonly SqliteSyntaxProvider SqlSyntax = new();

    protected MigrationBase(IMigrationContext context) => Context = context;

    protected IMigrationContext Context { get; }

    /// <summary>Builds schema statements, e.g. Create.Table&lt;TDto&gt;().Do().</summary>
    protected CreateBuilder Create => new(Context, SqlSyntax);

    /// <summary>Runs the migration (the executor calls this).</summary>
    public void Run() => Migrate();

    protected abstract void Migrate();

    protected bool TableExists(string tableName) => SqlSyntax.DoesTableExist(Context.Database, tableName);
}
