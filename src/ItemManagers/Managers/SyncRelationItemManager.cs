/*
 * Exposes relation types to the sync tree, with id -1 standing for a built "All relations" root.
 * Expanding a Udi returns the single relation type for a Guid key, or the list from the relation
 * service for the root. Local lookups use the int id and report a Guid Udi built from the type's
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

// the manager is for the relation types, but the serializer / services handle the relatation objects.
[SyncItemManager("relation-type", "relationTypes")]
public class SyncRelationItemManager : SyncItemManagerIndexBase<int>, ISyncItemManager
{
    private readonly IRelationService _relationService;

    public SyncRelationItemManager(IRelationService relationService)
    {
        _relationService = relationService;
    }

    protected override IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags)
    {
        // Each relation type becomes a SyncItem with the caller's flags, named by the type and
        // keyed by its Guid.
        return GetRelationTypes(item.Udi).Select(x => new SyncItem(flags)
        {
            Name = x.Name,
            Udi = Udi.Create(item.Udi.EntityType, x.Key)
        });
    }


    private IEnumerable<IRelationType> GetRelationTypes(Udi udi)
    {
        // A key with no relation type gives an empty sequence rather than a null item.
        if (!udi.IsRoot && udi is GuidUdi guidUdi)
            return _relationService.GetRelationTypeById(guidUdi.Guid).AsEnumerableOfOne().WhereNotNull();

        // Root Udis and non-Guid Udis reach this call with an empty id list.
        return _relationService.GetAllRelationTypes([]);
    }

    protected override SyncLocalItem? GetLocalEntity(int id)
    {
        // The root is built here rather than looked up, and it always reports children.
        if (id == -1)
        {
            // an ID of -1 means the root item.
            return new SyncLocalItem()
            {
                EntityType = this.EntityType,
                Id = "-1",
                Name = "All relations",
                Udi = Udi.Create(this.EntityType),
                HasChildren = true,
            };
        }

        var item = _relationService.GetRelationTypeById(id);
        // An unknown id yields null.
        if (item is null) return null;
        return new SyncLocalItem(item.Id)
        {
            Name = item.Name,
            Udi = Udi.Create(this.EntityType, item.Key),
            EntityType = this.EntityType
        };
    }

    public override SyncEntityInfo? GetSyncInfo(string entityType)
        => new SyncEntityInfo { TreeAlias = "relationTypes", SectionAlias = "settings" };
}
