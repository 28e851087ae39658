/*
 * Exposes macros to the sync tree. A local item is found by int id and given a Guid Udi from its
 * key. Expanding a Udi yields the one macro with that key, or every macro when the Udi is the root
 * or not a Guid Udi.
 */
using System.Collections.Generic;
using System.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Dependency;
using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

[SyncItemManager("macro", "macros")]
public class SyncMacroItemManager : SyncItemManagerIndexBase<int>, ISyncItemManager
{
    private IMacroService macroService;

    public SyncMacroItemManager(IMacroService macroService)
    {
        this.macroService = macroService;

    }

    protected override IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags)
    {
        // Descendant items keep the caller's flags unchanged and reuse the parent Udi's entity
        // type.
        return GetMacros(item.Udi).Select(x => new SyncItem(flags)
        {
            Name = x.Name,
            Udi = Udi.Create(item.Udi.EntityType, x.Key)
        });
    }

    protected override SyncLocalItem? GetLocalEntity(int id)
    {
        var item = macroService.GetById(id);
        if (item is null) return null;
        return new SyncLocalItem(item.Id)
        {
            Name = item.Name,
            Udi = Udi.Create(this.EntityType, item.Key),
            EntityType = this.EntityType
        };
    }

    private IEnumerable<IMacro> GetMacros(Udi udi)
    {
        // A key with no macro gives an empty sequence rather than a null entry.
        if (!udi.IsRoot && udi is GuidUdi guidUdi)
            return macroService.GetById(guidUdi.Guid).AsEnumerableOfOne().WhereNotNull();

        return macroService.GetAll();
    }

    public override SyncEntityInfo? GetSyncInfo(string entityType) 
        => new SyncEntityInfo { TreeAlias = "macros", SectionAlias = "settings" };
}
