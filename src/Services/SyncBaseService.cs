/*
 * Wraps a repository in Umbraco core scopes to give typed get, list, paged list, save, delete and
 * count operations, and checks an expansion licence through the complete manager. Every data
 * method opens its own scope with autoComplete set, calls the matching repository method inside
 * it, and lets disposal end the scope. A derived service therefore gets scoped access just by
 * calling or overriding these members. Licence state is not cached: each check asks the complete
 * manager again.
 */
using System.Data;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Scoping;

using uSync.Expansions.Core.Persistance;

namespace uSync.Expansions.Core.Services;

public abstract class SyncBaseService<TModel, TModelDTO>
    : ISyncService<TModel>
    where TModel : class
    where TModelDTO : class
{
    protected readonly ILogger<SyncBaseService<TModel, TModelDTO>> logger;

    protected ISyncReposistory<TModelDTO, TModel> baseRepo;
    protected ICoreScopeProvider scopeProvider;
    protected readonly CompleteManager completeManager;

    public SyncBaseService(
        ICoreScopeProvider scopeProvider,
        ISyncReposistory<TModelDTO, TModel> baseRepo,
        ILogger<SyncBaseService<TModel, TModelDTO>> logger,
        CompleteManager completeManager,
        string appAlias, string appVersion)
    {
        this.completeManager = completeManager;
        _appVersion = appVersion;

        this.scopeProvider = scopeProvider;
        this.logger = logger;
        this.baseRepo = baseRepo;

        _appAlias = appAlias;

    }

    private string _appAlias;
    private string _appVersion;

    /// <summary>
    /// Valid only for the alias and version given to the constructor.
    /// </summary>
    public bool IsLicenced()
        => completeManager.IsValid(_appAlias, _appVersion);

    /// <summary>
    /// Guard to run before licensed work; it throws rather than returning false, so an unlicensed
    /// expansion stops at the first guarded call.
    /// </summary>
    public virtual void EnsureLicence()
    {
        if (!IsLicenced())
        {
            throw new UnauthorizedAccessException($"uSync Expansion {_appAlias} is not licenced");
        }
    }

    public virtual TModel? Get(int id)
    {
        // With autoComplete set to true the scope completes when disposed, so no explicit Complete
        // call is needed before returning.
        using (var scope = scopeProvider.CreateCoreScope(IsolationLevel.Unspecified, repositoryCacheMode: RepositoryCacheMode.Unspecified, autoComplete: true))
        {
            return baseRepo.Get(id);
        }
    }

    public virtual IEnumerable<TModel> GetAll(params int[] ids)
    {
        using (var scope = scopeProvider.CreateCoreScope(IsolationLevel.Unspecified, repositoryCacheMode: RepositoryCacheMode.Unspecified, autoComplete: true))
        {
            return baseRepo.GetAll(ids);
        }
    }

    public virtual PagedResult<TModel> GetAllPaged(int page, int pageSize, params int[] ids)
    {
        using (var scope = scopeProvider.CreateCoreScope(IsolationLevel.Unspecified, repositoryCacheMode: RepositoryCacheMode.Unspecified, autoComplete: true))
        {
            return baseRepo.GetAllPaged(page, pageSize, ids);
        }
    }

    public virtual TModel Save(TModel item)
    {
        // Returns whatever the repository returns for the item, inside a scope that completes when
        // disposed.
        using (var scope = scopeProvider.CreateCoreScope(IsolationLevel.Unspecified, repositoryCacheMode: RepositoryCacheMode.Unspecified, autoComplete: true))
        {
            return baseRepo.Save(item);
        }
    }

    public virtual void Delete(int id)
    {
        using (var scope = scopeProvider.CreateCoreScope(IsolationLevel.Unspecified, repositoryCacheMode: RepositoryCacheMode.Unspecified, autoComplete: true))
        {
            baseRepo.Delete(id);
        }
    }

    /// <summary>
    /// Unlike the other data members this is not virtual, so derived services cannot change how
    /// counting is scoped.
    /// </summary>
    public int Count()
    {
        using (var scope = scopeProvider.CreateCoreScope(IsolationLevel.Unspecified, repositoryCacheMode: RepositoryCacheMode.Unspecified, autoComplete: true))
        {
            return baseRepo.Count();
        }
    }
}
