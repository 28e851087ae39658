// Stand-in for Umbraco 13's ContentTypeServiceBase (its content type repositories live in
// Umbraco.Cms.Infrastructure, not served on NuGet): document, media and member types held as real
// Umbraco.Cms.Core objects in the shared in-memory store, with their folders (EntityContainer).
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Services.Changes;

namespace Stubs.Services;

public abstract class InMemoryContentTypeServiceBase<TItem> : InMemoryServiceBase, IContentTypeBaseService
    where TItem : class, IContentTypeComposition
{
    protected InMemoryContentTypeServiceBase(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    /// <summary>The object type of this service's folders' contents (DocumentType, MediaType, MemberType).</summary>
    protected abstract Guid ContainedObjectType { get; }

    protected abstract INotification SavedNotification(IEnumerable<TItem> items, EventMessages messages);

    protected abstract INotification DeletedNotification(IEnumerable<TItem> items, EventMessages messages);

    protected abstract INotification ChangedNotification(IEnumerable<ContentTypeChange<TItem>> changes, EventMessages messages);

    public TItem? Get(int id) => Store.Get<TItem>(id);

    IContentTypeComposition? IContentTypeBaseService.Get(int id) => Get(id);

    public TItem? Get(Guid key) => Store.Get<TItem>(key);

    public TItem? Get(string alias) => Store.Find<TItem>(x => x.Alias == alias);

    public int Count() => Store.All<TItem>().Count;

    public IEnumerable<TItem> GetAll(params int[] ids) => Store.All<TItem>(x => !HasIds(ids) || ids.Contains(x.Id));

    public IEnumerable<TItem> GetAll(IEnumerable<Guid>? ids)
        => ids == null || !ids.Any() ? Store.All<TItem>() : Store.All<TItem>(x => ids.Contains(x.Key));

    public IEnumerable<TItem> GetChildren(int id) => Store.Children<TItem>(id);

    public IEnumerable<TItem> GetChildren(Guid id) => Store.Get<TItem>(id) is { } parent ? GetChildren(parent.Id) : [];

    public bool HasChildren(int id) => GetChildren(id).Any();

    public bool HasChildren(Guid id) => GetChildren(id).Any();

    public IEnumerable<TItem> GetDescendants(int id, bool andSelf)
    {
        var descendants = Store.Descendants<TItem>(id);
        return andSelf && Get(id) is { } self ? descendants.Prepend(self) : descendants;
    }

    /// <summary>The types that use the given one as a composition.</summary>
    public IEnumerable<TItem> GetComposedOf(int id)
        => Store.All<TItem>(x => x.ContentTypeComposition.Any(c => c.Id == id));

    /// <summary>Saves: Saved notification, then a Changed one (Create or RefreshMain).</summary>
    public void Save(TItem? item, int userId = Constants.Security.SuperUserId)
    {
        if (item != null)
        {
            Save(new[] { item }, userId);
        }
    }

    public void Save(IEnumerable<TItem> items, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var list = items.ToList();
        var changes = new List<ContentTypeChange<TItem>>();
        foreach (var item in list)
        {
            var isNew = !item.HasIdentity;
            if (isNew)
            {
                item.CreatorId = userId;
            }

            // like Umbraco's repository, each property type knows its data type's key as well as its id.
            foreach (var propertyType in item.PropertyTypes.Where(x => x.DataTypeKey == Guid.Empty))
            {
                propertyType.DataTypeKey = Store.Get<IDataType>(propertyType.DataTypeId)?.Key ?? Guid.Empty;
            }

            Store.Save(item);
            changes.Add(new ContentTypeChange<TItem>(item, isNew ? ContentTypeChangeTypes.Create : ContentTypeChangeTypes.RefreshMain));
        }

        Publish(SavedNotification(list, messages));
        Publish(ChangedNotification(changes, messages));
    }

    public void Delete(TItem item, int userId = Constants.Security.SuperUserId)
        => Delete(new[] { item }, userId);

    /// <summary>Deletes the types and the types below them: Deleted notification, then a Changed one (Remove).</summary>
    public void Delete(IEnumerable<TItem> items, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var list = items.SelectMany(x => Store.Descendants<TItem>(x.Id).Append(x)).DistinctBy(x => x.Id).ToList();
        foreach (var item in list)
        {
            Store.Remove(item.Id);
        }

        Publish(DeletedNotification(list, messages));
        Publish(ChangedNotification(list.Select(x => new ContentTypeChange<TItem>(x, ContentTypeChangeTypes.Remove)), messages));
    }

    public Attempt<OperationResult<OperationResultType, EntityContainer>?> CreateContainer(int parentContainerId, Guid key, string name, int userId = Constants.Security.SuperUserId)
        => CreateContainer(ContainedObjectType, parentContainerId, key, name, userId);

    public Attempt<OperationResult?> SaveContainer(EntityContainer container, int userId = Constants.Security.SuperUserId)
        => SaveContainer(container);

    public EntityContainer? GetContainer(int containerId) => GetContainer(ContainedObjectType, containerId);

    public EntityContainer? GetContainer(Guid containerId) => GetContainer(ContainedObjectType, containerId);

    public IEnumerable<EntityContainer> GetContainers(int[] containerIds) => GetContainers(ContainedObjectType, containerIds);

    public Attempt<OperationResult?> DeleteContainer(int containerId, int userId = Constants.Security.SuperUserId)
        => DeleteContainer(ContainedObjectType, containerId);
}

public partial class InMemoryContentTypeService : InMemoryContentTypeServiceBase<IContentType>
{
    public InMemoryContentTypeService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    protected override Guid ContainedObjectType => Constants.ObjectTypes.DocumentType;

    protected override INotification SavedNotification(IEnumerable<IContentType> items, EventMessages messages)
        => new ContentTypeSavedNotification(items, messages);

    protected override INotification DeletedNotification(IEnumerable<IContentType> items, EventMessages messages)
        => new ContentTypeDeletedNotification(items, messages);

    protected override INotification ChangedNotification(IEnumerable<ContentTypeChange<IContentType>> changes, EventMessages messages)
        => new ContentTypeChangedNotification(changes, messages);
}

public partial class InMemoryMediaTypeService : InMemoryContentTypeServiceBase<IMediaType>
{
    public InMemoryMediaTypeService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    protected override Guid ContainedObjectType => Constants.ObjectTypes.MediaType;

    protected override INotification SavedNotification(IEnumerable<IMediaType> items, EventMessages messages)
        => new MediaTypeSavedNotification(items, messages);

    protected override INotification DeletedNotification(IEnumerable<IMediaType> items, EventMessages messages)
        => new MediaTypeDeletedNotification(items, messages);

    protected override INotification ChangedNotification(IEnumerable<ContentTypeChange<IMediaType>> changes, EventMessages messages)
        => new MediaTypeChangedNotification(changes, messages);
}

public partial class InMemoryMemberTypeService : InMemoryContentTypeServiceBase<IMemberType>
{
    public InMemoryMemberTypeService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    protected override Guid ContainedObjectType => Constants.ObjectTypes.MemberType;

    protected override INotification SavedNotification(IEnumerable<IMemberType> items, EventMessages messages)
        => new MemberTypeSavedNotification(items, messages);

    protected override INotification DeletedNotification(IEnumerable<IMemberType> items, EventMessages messages)
        => new MemberTypeDeletedNotification(items, messages);

    protected override INotification ChangedNotification(IEnumerable<ContentTypeChange<IMemberType>> changes, EventMessages messages)
        => new MemberTypeChangedNotification(changes, messages);
}
