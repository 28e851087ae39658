using Microsoft.Extensions.Logging;

using NPoco;

using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Persistence;
using Umbraco.Cms.Infrastructure.Scoping;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Options;

/// <summary>
///  This class provides methodss to interact with the uSync options table.
/// </summary>
/// <remarks>
///  This holds states for things like uSyncCloud, if a item has been imported  (but not committed).
///  from the item manager.
/// 
///  The item manager can then manage and apply, reject those states.
/// </remarks>
internal class uSyncOptionsRepo
{
    private readonly ILogger<uSyncOptionsRepo> _logger;
    private readonly IScopeAccessor _scopeAccessor;

    public uSyncOptionsRepo(IScopeAccessor scopeAccessor, ILogger<uSyncOptionsRepo> logger)
    {
        _scopeAccessor = scopeAccessor;
        _logger = logger;
    }

    /// <summary>
    /// Every member reaches the database through the caller's ambient scope, so calls must run
    /// inside a scope; outside one they throw.
    /// </summary>
    private IScope AmbientScope => _scopeAccessor.AmbientScope
        ?? throw new InvalidOperationException("No ambient scope");

    private IUmbracoDatabase Database => AmbientScope.Database;

    private ISqlContext SqlContext => AmbientScope.SqlContext;

    private Sql<ISqlContext> Sql() => SqlContext.Sql();

    private Sql<ISqlContext> GetBaseQuery()
        => Sql()
        .Select("*")
        .From<uSyncOptionValue>();


    /// <summary>
    ///  Get's an option
    /// </summary>
    /// <remarks>
    ///  Returns null if the option does not exist.
    /// </remarks>
    public async Task<uSyncOptionValue?> Get(string key)
    {
        var query = GetBaseQuery()
            .Where<uSyncOptionValue>(x => x.Key == key);

        return await Database.FirstOrDefaultAsync<uSyncOptionValue>(query);
    }

    /// <summary>
    ///  save an option to the database.
    /// </summary>
    public async Task<uSyncOptionValue> Save(uSyncOptionValue model)
    {
        // Set here so both inserts and updates record the local server time.
        model.Updated = DateTime.Now;
        // The key is not auto-incremented, so existence is checked first; inserting an existing
        // key would clash with the primary key.
        if ((await Get(model.Key)) is null)
        {
            // Complete must be called, otherwise disposing the transaction rolls the write back.
            using var transaction = Database.GetTransaction();
            await Database.InsertAsync(model);
            transaction.Complete();
        }
        else
        {
            using var transaction = Database.GetTransaction();
            await Database.UpdateAsync(model);
            transaction.Complete();
        }

        return model;
    }

    /// <summary>
    ///  Deletes the item
    /// </summary>
    public async Task Delete(uSyncOptionValue value)
    {
        using var transaction = Database.GetTransaction();
        await Database.DeleteAsync(value);
        transaction.Complete();
    }
}
