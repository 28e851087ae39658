using uSync.Expansions.Core.Options;

using Umbraco.Cms.Core.Scoping;

namespace uSync.Expansions.Core.Options;
internal class uSyncOptionsService : IuSyncOptionsService
{
    private readonly uSyncOptionsRepo _repo;
    private readonly ICoreScopeProvider _scopeProvider;

    public uSyncOptionsService(uSyncOptionsRepo repo, ICoreScopeProvider scopeProvider)
    {
        _repo = repo;
        _scopeProvider = scopeProvider;
    }

    /// <summary>
    ///  Get the uSync option settings for a key (null if the option doesn't exist)
    /// </summary>
    public async Task<uSyncOptionValue?> GetAsync(string key)
    {
        // autoComplete completes the scope when it is disposed, so work inside commits without an
        // explicit Complete.
        using (var scope = _scopeProvider.CreateCoreScope(autoComplete: true))
        {
            return await _repo.Get(key);
        }
    }

    /// <summary>
    ///  get the value of the option (string.empty) if it doesn't exist.
    /// </summary>
    public async Task<string> GetValueAsync(string key)
    {
        var option = await GetAsync(key);
        // A missing option and one stored with a null value both come back as an empty string.
        return option?.Value ?? string.Empty;
    }

    /// <summary>
    ///  Set the value of a uSync option to a string.
    /// </summary>
    public async Task SetValueAsync(string key, string value)
    {
        // The repo fills in Updated, so only key and value are needed; an existing key is
        // overwritten.
        await SaveAsync(new uSyncOptionValue { Key = key, Value = value });
    }

    /// <summary>
    ///  save the uSync options
    /// </summary>
    public async Task<uSyncOptionValue> SaveAsync(uSyncOptionValue model)
    {
        using (var scope = _scopeProvider.CreateCoreScope(autoComplete: true))
        {
            return await _repo.Save(model);
        }
    }


    /// <summary>
    ///  Delete the uSync Option from the database.
    /// </summary>
    public async Task Delete(string key)
    {
        using (var scope = _scopeProvider.CreateCoreScope(autoComplete: true))
        {
            var option = await GetAsync(key);
            if (option != null)
                await _repo.Delete(option);
        }
    }
}
