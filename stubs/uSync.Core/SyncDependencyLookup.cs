// Stand-in for the sync library's dependency plumbing behind its handlers (not available here):
// loads an item of a handler's type through the site's Umbraco services and gives the dependency
// checkers found for that type.
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;

using uSync.Core.Serialization;

namespace uSync.Core.Dependency;

/// <summary>
///  Items by key, by id or all of them, for each item type a handler can serve, and the checkers
///  for a type.
/// </summary>
public class SyncDependencyLookup
{
    private readonly IServiceProvider _services;
    private readonly SyncDependencyCollection _checkers;

    public SyncDependencyLookup(IServiceProvider services, SyncDependencyCollection checkers)
    {
        _services = services;
        _checkers = checkers;
    }

    public IEnumerable<ISyncDependencyChecker<TObject>> GetCheckers<TObject>()
        => _checkers.OfType<ISyncDependencyChecker<TObject>>();

    public TObject? GetItem<TObject>(Guid key) where TObject : IEntity
        => (TObject?)Find(typeof(TObject), key);

    public TObject? GetItem<TObject>(int id) where TObject : IEntity
        => (TObject?)Find(typeof(TObject), id);

    /// <summary>
    ///  Every item of the type (the whole tree, not only its top level).
    /// </summary>
    public IEnumerable<TObject> GetAll<TObject>() where TObject : IEntity
        => All(typeof(TObject)).OfType<TObject>();

    private T Service<T>() where T : notnull => _services.GetRequiredService<T>();

    private object? Find(Type type, Guid key)
    {
        if (type == typeof(IContent)) return Service<IContentService>().GetById(key);
        if (type == typeof(IMedia)) return Service<IMediaService>().GetById(key);
        if (type == typeof(IMember)) return Service<IMemberService>().GetByKey(key);
        if (type == typeof(IContentType)) return Service<IContentTypeService>().Get(key);
        if (type == typeof(IMediaType)) return Service<IMediaTypeService>().Get(key);
        if (type == typeof(IMemberType)) return Service<IMemberTypeService>().Get(key);
        if (type == typeof(IDataType)) return Service<IDataTypeService>().GetDataType(key);
        if (type == typeof(ITemplate)) return Service<IFileService>().GetTemplate(key);
        if (type == typeof(IDictionaryItem)) return Service<ILocalizationService>().GetDictionaryItemById(key);
        if (type == typeof(IMacro)) return Service<IMacroService>().GetById(key);
        if (type == typeof(IRelationType)) return Service<IRelationService>().GetRelationTypeById(key);

        // languages and domains have no lookup by key in their services.
        return All(type).FirstOrDefault(x => x.Key == key);
    }

    private object? Find(Type type, int id)
    {
        if (type == typeof(IContent)) return Service<IContentService>().GetById(id);
        if (type == typeof(IMedia)) return Service<IMediaService>().GetById(id);
        if (type == typeof(IMember)) return Service<IMemberService>().GetById(id);
        if (type == typeof(IContentType)) return Service<IContentTypeService>().Get(id);
        if (type == typeof(IMediaType)) return Service<IMediaTypeService>().Get(id);
        if (type == typeof(IMemberType)) return Service<IMemberTypeService>().Get(id);
        if (type == typeof(IDataType)) return Service<IDataTypeService>().GetDataType(id);
        if (type == typeof(ITemplate)) return Service<IFileService>().GetTemplate(id);
        if (type == typeof(IDictionaryItem)) return Service<ILocalizationService>().GetDictionaryItemById(id);
        if (type == typeof(IMacro)) return Service<IMacroService>().GetById(id);
        if (type == typeof(IRelationType)) return Service<IRelationService>().GetRelationTypeById(id);
        if (type == typeof(ILanguage)) return Service<ILocalizationService>().GetLanguageById(id);
        if (type == typeof(IDomain)) return Service<IDomainService>().GetById(id);
        return null;
    }

    private IEnumerable<IEntity> All(Type type)
    {
        if (type == typeof(IContent) || type == typeof(IMedia) || type == typeof(IMember))
        {
            var objectType = type == typeof(IContent) ? UmbracoObjectTypes.Document
                : type == typeof(IMedia) ? UmbracoObjectTypes.Media : UmbracoObjectTypes.Member;
            return Service<IEntityService>().GetAll(objectType)
                .Select(x => Find(type, x.Id)).OfType<IEntity>().ToList();
        }

        if (type == typeof(IContentType)) return Service<IContentTypeService>().GetAll();
        if (type == typeof(IMediaType)) return Service<IMediaTypeService>().GetAll();
        if (type == typeof(IMemberType)) return Service<IMemberTypeService>().GetAll();
        if (type == typeof(IDataType)) return Service<IDataTypeService>().GetAll();
        if (type == typeof(ITemplate)) return Service<IFileService>().GetTemplates();
        if (type == typeof(ILanguage)) return Service<ILocalizationService>().GetAllLanguages();
        if (type == typeof(IDictionaryItem)) return Service<ILocalizationService>().GetDictionaryItemDescendants(null);
        if (type == typeof(IMacro)) return Service<IMacroService>().GetAll();
        if (type == typeof(IRelationType)) return Service<IRelationService>().GetAllRelationTypes();
        if (type == typeof(IDomain)) return Service<IDomainService>().GetAll(true);

        throw new NotSupportedException($"No dependency lookup for {type.Name}");
    }
}

/// <summary>
///  The item factory handlers are given, carrying the dependency lookup as well as the
///  serializers.
/// </summary>
public class SyncDependencyItemFactory : ISyncItemFactory
{
    private readonly ISyncItemFactory _inner;

    public SyncDependencyItemFactory(IServiceProvider services, SyncDependencyLookup dependencies)
    {
        _inner = ActivatorUtilities.CreateInstance<SyncItemFactory>(services);
        Dependencies = dependencies;
    }

    public SyncDependencyLookup Dependencies { get; }

    public IEnumerable<ISyncSerializer<TObject>> GetSerializers<TObject>()
        => _inner.GetSerializers<TObject>();
}
