using NPoco;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Infrastructure.Persistence;

namespace uSync.Expansions.Core.Persistance;

/// <summary>
///  general 1:1 repository interface 
/// </summary>
/// <remarks>
///  the repository is deiving from the DTO (as its sort of generated from it)
///  but the model should not be DTO derived.  
///  
///  (as get returns the model, which isn't derived from a DTO)
///  
/// </remarks>
/// <typeparam name="TModelDTO"></typeparam>
/// <typeparam name="TModel"></typeparam>
public interface ISyncReposistory<TModelDTO, TModel>
    where TModelDTO : class
    where TModel : class
{
    /// <summary>
    /// The DTO type only ties the repository to its table; every method works with the model.
    /// </summary>
    int Count();
    void Delete(int id);
    TModel Get(int id);
    IEnumerable<TModel> GetAll(params int[] ids);
    /// <summary>
    /// Pages through the given ids, or through all rows when none are passed.
    /// </summary>
    PagedResult<TModel> GetAllPaged(int page, int pageSize, params int[] ids);
    /// <summary>
    /// Caller-built SQL for filtered paging.
    /// </summary>
    PagedResult<TModel> GetPaged(int page, int pageSize, Sql<ISqlContext> sql);
    TModel Save(TModel item);
}
