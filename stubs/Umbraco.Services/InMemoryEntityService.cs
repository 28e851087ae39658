// Stand-in for Umbraco 13's EntityService (its entity repository, a view over umbracoNode, lives
// in Umbraco.Cms.Infrastructure, not served on NuGet): a read-only view, as real Umbraco.Cms.Core
// EntitySlim objects, over the tree items in the shared in-memory store (documents, blueprints,
// media, members, document/media/member types, data types, their folders, templates).
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Persistence.Querying;
using Umbraco.Cms.Core.Services;

namespace Stubs.Services;

public partial class InMemoryEntityService
{
    private readonly InMemoryUmbracoStore _store;

    public InMemoryEntityService(InMemoryUmbracoStore store) => _store = store;

    /// <summary>The umbracoNode object type of a stored item, or Unknown for items kept elsewhere (languages, macros, …).</summary>
    public static UmbracoObjectTypes ObjectTypeOf(IEntity item) => item switch
    {
        IContent content => content.Blueprint ? UmbracoObjectTypes.DocumentBlueprint : UmbracoObjectTypes.Document,
        IMedia => UmbracoObjectTypes.Media,
        IMember => UmbracoObjectTypes.Member,
        IContentType => UmbracoObjectTypes.DocumentType,
        IMediaType => UmbracoObjectTypes.MediaType,
        IMemberType => UmbracoObjectTypes.MemberType,
        IDataType => UmbracoObjectTypes.DataType,
        EntityContainer container => ObjectTypes.GetUmbracoObjectType(container.ContainerObjectType),
        ITemplate => UmbracoObjectTypes.Template,
        _ => UmbracoObjectTypes.Unknown,
    };

    private List<IEntitySlim> Entities(Func<IEntity, bool> where)
    {
        var nodes = _store.All<IEntity>(x => ObjectTypeOf(x) != UmbracoObjectTypes.Unknown);
        return nodes.Where(where).Select(x => ToSlim(x, nodes)).ToList();
    }

    private static IEntitySlim ToSlim(IEntity item, List<IEntity> nodes)
    {
        EntitySlim slim = item switch
        {
            IContent content => new DocumentEntitySlim
            {
                ContentTypeAlias = content.ContentType.Alias,
                ContentTypeIcon = content.ContentType.Icon,
                Variations = content.ContentType.Variations,
                Published = content.Published,
                Edited = content.Edited,
            },
            IMedia media => new MediaEntitySlim
            {
                ContentTypeAlias = media.ContentType.Alias,
                ContentTypeIcon = media.ContentType.Icon,
                MediaPath = media.HasProperty(Constants.Conventions.Media.File) ? media.GetValue<string>(Constants.Conventions.Media.File) : null,
            },
            IMember member => new MemberEntitySlim
            {
                ContentTypeAlias = member.ContentType.Alias,
                ContentTypeIcon = member.ContentType.Icon,
            },
            _ => new EntitySlim(),
        };

        slim.Id = item.Id;
        slim.Key = item.Key;
        slim.CreateDate = item.CreateDate;
        slim.UpdateDate = item.UpdateDate;
        slim.NodeObjectType = ObjectTypes.GetGuid(ObjectTypeOf(item));
        slim.ParentId = InMemoryUmbracoStore.ParentOf(item) ?? Constants.System.Root;
        slim.Path = InMemoryUmbracoStore.PathOf(item) ?? string.Empty;
        slim.HasChildren = nodes.Any(x => x.Id != item.Id && InMemoryUmbracoStore.ParentOf(x) == item.Id);
        switch (item)
        {
            case ITreeEntity tree:
                slim.Name = tree.Name;
                slim.Level = tree.Level;
                slim.SortOrder = tree.SortOrder;
                slim.Trashed = tree.Trashed;
                slim.CreatorId = tree.CreatorId;
                break;
            case ITemplate template:
                slim.Name = template.Name;
                slim.Level = slim.Path.Split(',').Length - 1;
                break;
        }

        return slim;
    }

    private static bool IsBelow(IEntity item, int id)
        => item.Id != id && InMemoryUmbracoStore.PathOf(item) is string path && ("," + path + ",").Contains("," + id + ",");

    public IEntitySlim? Get(int id) => Entities(x => x.Id == id).FirstOrDefault();

    public IEntitySlim? Get(Guid key) => Entities(x => x.Key == key).FirstOrDefault();

    public IEntitySlim? Get(int id, UmbracoObjectTypes objectType)
        => Entities(x => x.Id == id && ObjectTypeOf(x) == objectType).FirstOrDefault();

    public IEntitySlim? Get(Guid key, UmbracoObjectTypes objectType)
        => Entities(x => x.Key == key && ObjectTypeOf(x) == objectType).FirstOrDefault();

    public bool Exists(int id) => Get(id) != null;

    public bool Exists(Guid key) => Get(key) != null;

    public IEnumerable<IEntitySlim> GetAll(UmbracoObjectTypes objectType)
        => Entities(x => ObjectTypeOf(x) == objectType);

    public IEnumerable<IEntitySlim> GetAll(UmbracoObjectTypes objectType, params int[] ids)
        => Entities(x => ObjectTypeOf(x) == objectType && (ids.Length == 0 || ids.Contains(x.Id)));

    public IEnumerable<IEntitySlim> GetAll(UmbracoObjectTypes objectType, params Guid[] keys)
        => Entities(x => ObjectTypeOf(x) == objectType && (keys.Length == 0 || keys.Contains(x.Key)));

    public IEnumerable<IEntitySlim> GetAll(Guid objectType) => GetAll(ObjectTypes.GetUmbracoObjectType(objectType));

    public IEnumerable<IEntitySlim> GetAll(Guid objectType, params int[] ids) => GetAll(ObjectTypes.GetUmbracoObjectType(objectType), ids);

    public IEnumerable<IEntitySlim> GetAll(Guid objectType, params Guid[] keys) => GetAll(ObjectTypes.GetUmbracoObjectType(objectType), keys);

    public IEnumerable<IEntitySlim> GetRootEntities(UmbracoObjectTypes objectType)
        => Entities(x => ObjectTypeOf(x) == objectType && InMemoryUmbracoStore.ParentOf(x) == Constants.System.Root);

    public IEntitySlim? GetParent(int id)
        => Get(id) is { ParentId: > 0 } entity ? Get(entity.ParentId) : null;

    public IEntitySlim? GetParent(int id, UmbracoObjectTypes objectType)
        => Get(id) is { ParentId: > 0 } entity ? Get(entity.ParentId, objectType) : null;

    public IEnumerable<IEntitySlim> GetChildren(int id)
        => Entities(x => x.Id != id && InMemoryUmbracoStore.ParentOf(x) == id);

    public IEnumerable<IEntitySlim> GetChildren(int id, UmbracoObjectTypes objectType)
        => GetChildren(id).Where(x => ObjectTypes.GetUmbracoObjectType(x.NodeObjectType) == objectType).ToList();

    public IEnumerable<IEntitySlim> GetDescendants(int id) => Entities(x => IsBelow(x, id));

    public IEnumerable<IEntitySlim> GetDescendants(int id, UmbracoObjectTypes objectType)
        => Entities(x => ObjectTypeOf(x) == objectType && IsBelow(x, id));

    public IEnumerable<IEntitySlim> GetPagedChildren(int id, UmbracoObjectTypes objectType, long pageIndex, int pageSize, out long totalRecords, IQuery<IUmbracoEntity>? filter = null, Ordering? ordering = null)
        => Page(GetChildren(id, objectType), pageIndex, pageSize, out totalRecords, filter);

    public IEnumerable<IEntitySlim> GetPagedDescendants(int id, UmbracoObjectTypes objectType, long pageIndex, int pageSize, out long totalRecords, IQuery<IUmbracoEntity>? filter = null, Ordering? ordering = null)
        => Page(GetDescendants(id, objectType), pageIndex, pageSize, out totalRecords, filter);

    private static IEnumerable<IEntitySlim> Page(IEnumerable<IEntitySlim> items, long pageIndex, int pageSize, out long totalRecords, IQuery<IUmbracoEntity>? filter)
    {
        if (filter != null)
        {
            throw new NotSupportedException();
        }

        var list = items.ToList();
        totalRecords = list.Count;
        return pageSize <= 0 ? list : list.Skip((int)(pageIndex * pageSize)).Take(pageSize).ToList();
    }

    public UmbracoObjectTypes GetObjectType(int id)
        => _store.Get<IEntity>(id) is { } item ? ObjectTypeOf(item) : UmbracoObjectTypes.Unknown;

    public UmbracoObjectTypes GetObjectType(Guid key)
        => _store.Get<IEntity>(key) is { } item ? ObjectTypeOf(item) : UmbracoObjectTypes.Unknown;

    public UmbracoObjectTypes GetObjectType(IUmbracoEntity entity)
        => entity is IEntitySlim slim ? ObjectTypes.GetUmbracoObjectType(slim.NodeObjectType) : GetObjectType(entity.Id);

    public Attempt<int> GetId(Guid key, UmbracoObjectTypes objectType)
        => Get(key, objectType) is { } entity ? Attempt.Succeed(entity.Id) : Attempt<int>.Fail();

    /// <summary>The id for a GUID udi, its entity type giving the object type; other udis fail.</summary>
    public Attempt<int> GetId(Udi udi)
    {
        if (udi is not GuidUdi guidUdi)
        {
            return Attempt<int>.Fail();
        }

        UmbracoObjectTypes objectType;
        try
        {
            objectType = UdiEntityTypeHelper.ToUmbracoObjectType(guidUdi.EntityType);
        }
        catch (NotSupportedException)
        {
            return Attempt<int>.Fail();
        }

        return GetId(guidUdi.Guid, objectType);
    }

    public Attempt<Guid> GetKey(int id, UmbracoObjectTypes umbracoObjectType)
        => Get(id, umbracoObjectType) is { } entity ? Attempt.Succeed(entity.Key) : Attempt<Guid>.Fail();
}
