using Microsoft.Extensions.Logging;

using NPoco;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Persistance;

/// <summary>
///  base for the 1:1 repositories (one DTO table, one model).
/// </summary>
/// <remarks>
///  every call runs through the caller's ambient scope, so it must be made inside one.
/// </remarks>
public abstract class SyncReposistoryBase<TModelDTO, TModel> : ISyncReposistory<TModelDTO, TModel>
    where TModelDTO : class
    where TModel : class
{
    private readonly IScopeAccessor _scopeAccessor;
    protected ILogger<SyncReposistoryBase<TModelDTO, TModel>> logger;
    protected string tableName;

    protected SyncReposistoryBase(IScopeAccessor scopeAccessor, ILogger<SyncReposistoryBase<TModelDTO, TModel>> logger, string tableName)
    {
        _scopeAccessor = scopeAccessor;
        this.logger = logger;
        this.tableName = tableName;
    }

    private IScope AmbientScope => _scopeAccessor.AmbientScope
        ?? throw new InvalidOperationException("No ambient scope");

    protected IUmbracoDatabase Database => AmbientScope.Database;

    protected Sql<ISqlContext> Sql() => AmbientScope.SqlContext.Sql();

    protected Sql<ISqlContext> GetBaseQuery(bool isCount)
        => (isCount ? Sql().SelectCount() : Sql().SelectAll()).From<TModelDTO>();

    /// <summary>
    ///  appends the default sort (by id) to the query in place.
    /// </summary>
    protected virtual Sql GetBaseSort(Sql<ISqlContext> sql)
        => sql.OrderBy($"{tableName}.id");

    protected abstract TModelDTO ConvertToDTO(TModel item);

    protected abstract TModel ConvertToModel(TModelDTO dto);

    public int Count()
        => Database.ExecuteScalar<int>(GetBaseQuery(true));

    public void Delete(int id)
        => Database.Delete<TModelDTO>(id);

    /// <summary>
    ///  returns null when there is no row with this id.
    /// </summary>
    public TModel Get(int id)
    {
        var dto = Database.SingleOrDefaultById<TModelDTO>(id);
        return dto == null ? null : ConvertToModel(dto);
    }

    /// <summary>
    ///  every row when no ids are passed.
    /// </summary>
    public IEnumerable<TModel> GetAll(params int[] ids)
        => Database.Fetch<TModelDTO>(GetAllQuery(ids)).Select(ConvertToModel).ToList();

    public PagedResult<TModel> GetAllPaged(int page, int pageSize, params int[] ids)
        => GetPaged(page, pageSize, GetAllQuery(ids));

    /// <summary>
    ///  pages are 1-based (as NPoco's Page)
    /// </summary>
    public PagedResult<TModel> GetPaged(int page, int pageSize, Sql<ISqlContext> sql)
    {
        var result = Database.Page<TModelDTO>(Math.Max(1, page), pageSize, sql);
        return new PagedResult<TModel>(result.TotalItems, result.CurrentPage, result.ItemsPerPage)
        {
            Items = result.Items.Select(ConvertToModel)
        };
    }

    /// <summary>
    ///  inserts a new item (Id of 0) or updates an existing one.
    /// </summary>
    public TModel Save(TModel item)
    {
        var dto = ConvertToDTO(item);
        Database.Save(dto);
        return ConvertToModel(dto);
    }

    private Sql<ISqlContext> GetAllQuery(int[] ids)
    {
        var sql = GetBaseQuery(false);
        if (ids.Length > 0) sql.Where($"{tableName}.id IN (@0)", ids);
        GetBaseSort(sql);
        return sql;
    }
}
