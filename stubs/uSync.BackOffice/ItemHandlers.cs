// Stand-in for the sync library's uSync.BackOffice.SyncHandlers.Handlers namespace (not available
// here): one handler per item type besides content. Each names its alias, folder, priority
// (lower imports first: languages and data types before the types that use them, types before
// content, content before domains) and entity type, and says how to list its items and an item's
// children; the base does the rest through the item type's serializer.
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.Core;

using UdiEntityType = Umbraco.Cms.Core.Constants.UdiEntityType;

namespace uSync.BackOffice.SyncHandlers.Handlers;

/// <summary>
///  A handler whose items come from one Umbraco service.
/// </summary>
public abstract class ServiceHandlerBase<TObject, TService> : SyncHandlerBase<TObject, TService>, ISyncHandler
    where TObject : Umbraco.Cms.Core.Models.Entities.IEntity
{
    protected readonly TService service;

    protected ServiceHandlerBase(ILogger<SyncHandlerBase<TObject, TService>> logger, IEntityService entityService, TService service,
        AppCaches appCaches, IShortStringHelper shortStringHelper, SyncFileService syncFileService,
        uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory)
        => this.service = service;
}

[SyncHandler("LanguageHandler", "Languages", "Languages", 5, EntityType = UdiEntityType.Language, Icon = "icon-globe")]
public class LanguageHandler : ServiceHandlerBase<ILanguage, ILocalizationService>
{
    public LanguageHandler(ILogger<LanguageHandler> logger, IEntityService entityService, ILocalizationService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<ILanguage> GetAllItems() => service.GetAllLanguages();

    protected override string GetItemName(ILanguage item) => item.IsoCode;
}

[SyncHandler("DictionaryHandler", "Dictionary", "Dictionary", 6, EntityType = UdiEntityType.DictionaryItem, Icon = "icon-book-alt")]
public class DictionaryHandler : ServiceHandlerBase<IDictionaryItem, ILocalizationService>
{
    public DictionaryHandler(ILogger<DictionaryHandler> logger, IEntityService entityService, ILocalizationService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    /// <summary>
    ///  Root items, then each level below.
    /// </summary>
    protected override IEnumerable<IDictionaryItem> GetAllItems()
    {
        var items = service.GetRootDictionaryItems().ToList();
        for (var level = items.ToList(); level.Count > 0; items.AddRange(level))
            level = level.SelectMany(x => service.GetDictionaryItemChildren(x.Key)).ToList();
        return items;
    }

    protected override IEnumerable<IDictionaryItem> GetChildren(IDictionaryItem item) => service.GetDictionaryItemChildren(item.Key);

    protected override string GetItemName(IDictionaryItem item) => item.ItemKey;
}

[SyncHandler("DataTypeHandler", "Datatypes", "DataTypes", 10, EntityType = UdiEntityType.DataType, Icon = "icon-autofill")]
public class DataTypeHandler : ServiceHandlerBase<IDataType, IDataTypeService>
{
    public DataTypeHandler(ILogger<DataTypeHandler> logger, IEntityService entityService, IDataTypeService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<IDataType> GetAllItems() => service.GetAll();
}

[SyncHandler("TemplateHandler", "Templates", "Templates", 15, EntityType = UdiEntityType.Template, Icon = "icon-layout")]
public class TemplateHandler : ServiceHandlerBase<ITemplate, IFileService>
{
    public TemplateHandler(ILogger<TemplateHandler> logger, IEntityService entityService, IFileService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<ITemplate> GetAllItems() => service.GetTemplates().OrderBy(x => x.Path?.Length ?? 0);

    protected override IEnumerable<ITemplate> GetChildren(ITemplate item) => service.GetTemplates(item.Id);

    protected override string GetItemName(ITemplate item) => item.Alias;
}

[SyncHandler("ContentTypeHandler", "Document Types", "ContentTypes", 20, IsTwoPass = true, EntityType = UdiEntityType.DocumentType, Icon = "icon-item-arrangement")]
public class ContentTypeHandler : ServiceHandlerBase<IContentType, IContentTypeService>
{
    public ContentTypeHandler(ILogger<ContentTypeHandler> logger, IEntityService entityService, IContentTypeService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<IContentType> GetAllItems() => service.GetAll();

    protected override IEnumerable<IContentType> GetChildren(IContentType item) => service.GetChildren(item.Id);
}

[SyncHandler("MediaTypeHandler", "Media Types", "MediaTypes", 25, IsTwoPass = true, EntityType = UdiEntityType.MediaType, Icon = "icon-thumbnails")]
public class MediaTypeHandler : ServiceHandlerBase<IMediaType, IMediaTypeService>
{
    public MediaTypeHandler(ILogger<MediaTypeHandler> logger, IEntityService entityService, IMediaTypeService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<IMediaType> GetAllItems() => service.GetAll();

    protected override IEnumerable<IMediaType> GetChildren(IMediaType item) => service.GetChildren(item.Id);
}

[SyncHandler("MemberTypeHandler", "Member Types", "MemberTypes", 30, IsTwoPass = true, EntityType = UdiEntityType.MemberType, Icon = "icon-users")]
public class MemberTypeHandler : ServiceHandlerBase<IMemberType, IMemberTypeService>
{
    public MemberTypeHandler(ILogger<MemberTypeHandler> logger, IEntityService entityService, IMemberTypeService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<IMemberType> GetAllItems() => service.GetAll();

    protected override IEnumerable<IMemberType> GetChildren(IMemberType item) => service.GetChildren(item.Id);
}

[SyncHandler("MacroHandler", "Macros", "Macros", 35, EntityType = UdiEntityType.Macro, Icon = "icon-settings-alt")]
public class MacroHandler : ServiceHandlerBase<IMacro, IMacroService>
{
    public MacroHandler(ILogger<MacroHandler> logger, IEntityService entityService, IMacroService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<IMacro> GetAllItems() => service.GetAll();

    protected override string GetItemName(IMacro item) => item.Alias;
}

[SyncHandler("RelationTypeHandler", "Relations", "RelationTypes", 40, EntityType = UdiEntityType.RelationType, Icon = "icon-traffic")]
public class RelationTypeHandler : ServiceHandlerBase<IRelationType, IRelationService>
{
    public RelationTypeHandler(ILogger<RelationTypeHandler> logger, IEntityService entityService, IRelationService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    protected override IEnumerable<IRelationType> GetAllItems() => service.GetAllRelationTypes();

    protected override string GetItemName(IRelationType item) => item.Alias;
}

[SyncHandler("MediaHandler", "Media", "Media", 1100, IsTwoPass = true, EntityType = UdiEntityType.Media, Icon = "icon-picture")]
public class MediaHandler : ServiceHandlerBase<IMedia, IMediaService>
{
    public MediaHandler(ILogger<MediaHandler> logger, IEntityService entityService, IMediaService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    public override string Group => uSyncBackOfficeConstants.Groups.Content;

    protected override IEnumerable<IMedia> GetAllItems()
        => service.GetPagedDescendants(Umbraco.Cms.Core.Constants.System.Root, 0, int.MaxValue, out _)
            .Where(x => !x.Trashed).OrderBy(x => x.Level).ThenBy(x => x.SortOrder);

    protected override IEnumerable<IMedia> GetChildren(IMedia item) => service.GetPagedChildren(item.Id, 0, int.MaxValue, out _);
}

[SyncHandler("DomainHandler", "Domains", "Domains", 1300, EntityType = "domain", Icon = "icon-home")]
public class DomainHandler : ServiceHandlerBase<IDomain, IDomainService>
{
    public DomainHandler(ILogger<DomainHandler> logger, IEntityService entityService, IDomainService service, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService, uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, service, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory) { }

    public override string Group => uSyncBackOfficeConstants.Groups.Content;

    protected override IEnumerable<IDomain> GetAllItems() => service.GetAll(true);

    protected override string GetItemName(IDomain item) => item.DomainName;
}
