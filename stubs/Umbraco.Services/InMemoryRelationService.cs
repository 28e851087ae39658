// Stand-in for Umbraco 13's RelationService, relation types part (its relation type repository
// lives in Umbraco.Cms.Infrastructure, not served on NuGet): relation types held as real
// Umbraco.Cms.Core RelationType objects in the shared in-memory store.
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;

namespace Stubs.Services;

public partial class InMemoryRelationService : InMemoryServiceBase
{
    public InMemoryRelationService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    public IRelationType? GetRelationTypeById(int id) => Store.Get<IRelationType>(id);

    public IRelationType? GetRelationTypeById(Guid id) => Store.Get<IRelationType>(id);

    public IRelationType? GetRelationTypeByAlias(string alias) => Store.Find<IRelationType>(x => x.Alias == alias);

    public IEnumerable<IRelationType> GetAllRelationTypes(params int[] ids)
        => Store.All<IRelationType>(x => !HasIds(ids) || ids.Contains(x.Id));

    /// <summary>Saves: RelationTypeSavedNotification.</summary>
    public void Save(IRelationType relationType)
    {
        Store.Save(relationType);
        Publish(new RelationTypeSavedNotification(relationType, new EventMessages()));
    }

    /// <summary>Deletes: RelationTypeDeletedNotification.</summary>
    public void Delete(IRelationType relationType)
    {
        Store.Remove(relationType.Id);
        Publish(new RelationTypeDeletedNotification(relationType, new EventMessages()));
    }
}
