// Stand-in for the shared plumbing of Umbraco 13's Core services (scopes, repositories and
// event messages come from Umbraco.Cms.Infrastructure, not served on NuGet): the store and the
// real IEventAggregator that the in-memory services publish their notifications through.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Persistence.Querying;
using Umbraco.Cms.Core.Services;

namespace Stubs.Services;

public abstract class InMemoryServiceBase
{
    protected InMemoryServiceBase(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
    {
        Store = store;
        EventAggregator = eventAggregator;
    }

    protected InMemoryUmbracoStore Store { get; }

    protected IEventAggregator EventAggregator { get; }

    /// <summary>Publishes synchronously, so the handlers have run when the call returns.</summary>
    protected void Publish<TNotification>(TNotification notification)
        where TNotification : INotification
        => EventAggregator.Publish(notification);

    /// <summary>One page of the given items; a filter query needs Umbraco's SQL layer.</summary>
    protected static IEnumerable<T> Page<T, TQuery>(IEnumerable<T> items, long pageIndex, int pageSize, out long totalRecords, IQuery<TQuery>? filter)
    {
        if (filter != null)
        {
            throw new NotSupportedException();
        }

        var list = items.ToList();
        totalRecords = list.Count;
        return pageSize <= 0 ? list : list.Skip((int)(pageIndex * pageSize)).Take(pageSize).ToList();
    }

    protected static bool HasIds(int[]? ids) => ids != null && ids.Length > 0;

    /// <summary>Stamps the user as writer (and creator of a new item), then stores the item.</summary>
    protected void SaveAs(IContentBase item, int userId)
    {
        if (!item.HasIdentity)
        {
            item.CreatorId = userId;
        }
        item.WriterId = userId;
        Store.Save(item);
    }

    /// <summary>Saves a folder (EntityContainer) of the given contained type, with EntityContainerSavedNotification.</summary>
    protected Attempt<OperationResult<OperationResultType, EntityContainer>?> CreateContainer(Guid containedObjectType, int parentId, Guid key, string name, int userId)
    {
        var container = new EntityContainer(containedObjectType)
        {
            Name = name,
            ParentId = parentId,
            CreatorId = userId,
            Key = key,
        };
        SaveContainer(container);
        return OperationResult.Attempt.Succeed(new EventMessages(), container);
    }

    protected Attempt<OperationResult?> SaveContainer(EntityContainer container)
    {
        var messages = new EventMessages();
        Store.Save(container);
        Publish(new EntityContainerSavedNotification(container, messages));
        return OperationResult.Attempt.Succeed(messages);
    }

    protected EntityContainer? GetContainer(Guid containedObjectType, int id)
        => Store.Get<EntityContainer>(id) is { } container && container.ContainedObjectType == containedObjectType ? container : null;

    protected EntityContainer? GetContainer(Guid containedObjectType, Guid key)
        => Store.Get<EntityContainer>(key) is { } container && container.ContainedObjectType == containedObjectType ? container : null;

    protected IEnumerable<EntityContainer> GetContainers(Guid containedObjectType, int[] ids)
        => Store.All<EntityContainer>(x => x.ContainedObjectType == containedObjectType && (!HasIds(ids) || ids.Contains(x.Id)));

    protected Attempt<OperationResult?> DeleteContainer(Guid containedObjectType, int id)
    {
        var messages = new EventMessages();
        if (GetContainer(containedObjectType, id) is not { } container)
        {
            return OperationResult.Attempt.NoOperation(messages);
        }

        if (Store.Children<IEntity>(id).Count > 0)
        {
            return Attempt.Fail(new OperationResult(OperationResultType.FailedCannot, messages));
        }

        Store.Remove(id);
        Publish(new EntityContainerDeletedNotification(container, messages));
        return OperationResult.Attempt.Succeed(messages);
    }
}
