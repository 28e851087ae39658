// Stand-in for Umbraco 13's DataTypeService (its data type repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): data types held as real Umbraco.Cms.Core
// DataType objects in the shared in-memory store, with their folders (EntityContainer).
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Services;

namespace Stubs.Services;

public partial class InMemoryDataTypeService : InMemoryServiceBase
{
    public InMemoryDataTypeService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    public IDataType? GetDataType(int id) => Store.Get<IDataType>(id);

    public IDataType? GetDataType(Guid id) => Store.Get<IDataType>(id);

    public IDataType? GetDataType(string name) => Store.Find<IDataType>(x => x.Name == name);

    public IEnumerable<IDataType> GetAll(params int[] ids) => Store.All<IDataType>(x => !HasIds(ids) || ids.Contains(x.Id));

    public IEnumerable<IDataType> GetByEditorAlias(string propertyEditorAlias)
        => Store.All<IDataType>(x => x.EditorAlias == propertyEditorAlias);

    /// <summary>Saves: DataTypeSavedNotification.</summary>
    public void Save(IDataType dataType, int userId = Constants.Security.SuperUserId)
        => Save(new[] { dataType }, userId);

    public void Save(IEnumerable<IDataType> dataTypeDefinitions, int userId = Constants.Security.SuperUserId)
    {
        var items = dataTypeDefinitions.ToList();
        foreach (var dataType in items)
        {
            if (!dataType.HasIdentity)
            {
                dataType.CreatorId = userId;
            }
            Store.Save(dataType);
        }

        Publish(new DataTypeSavedNotification(items, new EventMessages()));
    }

    /// <summary>Deletes: DataTypeDeletedNotification.</summary>
    public void Delete(IDataType dataType, int userId = Constants.Security.SuperUserId)
    {
        Store.Remove(dataType.Id);
        Publish(new DataTypeDeletedNotification(dataType, new EventMessages()));
    }

    public Attempt<OperationResult<OperationResultType, EntityContainer>?> CreateContainer(int parentId, Guid key, string name, int userId = Constants.Security.SuperUserId)
        => CreateContainer(Constants.ObjectTypes.DataType, parentId, key, name, userId);

    public Attempt<OperationResult?> SaveContainer(EntityContainer container, int userId = Constants.Security.SuperUserId)
        => SaveContainer(container);

    public EntityContainer? GetContainer(int containerId) => GetContainer(Constants.ObjectTypes.DataType, containerId);

    public EntityContainer? GetContainer(Guid containerId) => GetContainer(Constants.ObjectTypes.DataType, containerId);

    public IEnumerable<EntityContainer> GetContainers(int[] containerIds) => GetContainers(Constants.ObjectTypes.DataType, containerIds);

    public Attempt<OperationResult?> DeleteContainer(int containerId, int userId = Constants.Security.SuperUserId)
        => DeleteContainer(Constants.ObjectTypes.DataType, containerId);
}
