// Stand-in for Umbraco 13's MacroService (its macro repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): macros held as real Umbraco.Cms.Core Macro
// objects in the shared in-memory store.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;

namespace Stubs.Services;

public partial class InMemoryMacroService : InMemoryServiceBase
{
    public InMemoryMacroService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    public IMacro? GetById(int id) => Store.Get<IMacro>(id);

    public IMacro? GetById(Guid id) => Store.Get<IMacro>(id);

    public IMacro? GetByAlias(string alias) => Store.Find<IMacro>(x => x.Alias == alias);

    public IEnumerable<IMacro> GetAll() => Store.All<IMacro>();

    public IEnumerable<IMacro> GetAll(params int[] ids) => Store.All<IMacro>(x => !HasIds(ids) || ids.Contains(x.Id));

    public IEnumerable<IMacro> GetAll(params Guid[] ids) => Store.All<IMacro>(x => ids.Length == 0 || ids.Contains(x.Key));

    /// <summary>Saves: MacroSavedNotification.</summary>
    public void Save(IMacro macro, int userId = Constants.Security.SuperUserId)
    {
        Store.Save(macro);
        Publish(new MacroSavedNotification(macro, new EventMessages()));
    }

    /// <summary>Deletes: MacroDeletedNotification.</summary>
    public void Delete(IMacro macro, int userId = Constants.Security.SuperUserId)
    {
        Store.Remove(macro.Id);
        Publish(new MacroDeletedNotification(macro, new EventMessages()));
    }
}
