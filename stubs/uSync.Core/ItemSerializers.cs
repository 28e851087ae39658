// Stand-in for the sync library's uSync.Core.Serialization.Serializers namespace (not available
// here): one serializer per item type the add-on moves (language, dictionary item, data type,
// template, document/media/member type, macro, relation type, media, domain). Each writes the
// item's key, alias, level, parent and the fields other items point at, and reads them back
// through the Umbraco service.
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.PropertyEditors;
using Umbraco.Cms.Core.Serialization;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

using uSync.Core.Mapping;
using uSync.Core.Models;

using CoreConstants = Umbraco.Cms.Core.Constants;

namespace uSync.Core.Serialization.Serializers;

internal static class SyncXml
{
    public static SyncAttempt<XElement> Done<T>(string name, XElement node)
        => SyncAttempt<XElement>.Succeed(name, node, typeof(T), ChangeType.Export);

    public static SyncAttempt<T> Done<T>(string name, T item)
        => SyncAttempt<T>.Succeed(name, item, typeof(T), ChangeType.Import);

    public static SyncAttempt<T> Fail<T>(string message)
        => SyncAttempt<T>.SucceedIf(false, message, default, typeof(T), ChangeType.NoChange);

    public static bool IsTrue(string? value) => bool.TryParse(value, out var result) && result;

    public static XElement Parent(Guid key) => new("Parent", new XAttribute("Key", key));

    public static Guid ParentKey(XElement node)
        => node.Element("Info")?.Element("Parent")?.Attribute("Key").ValueOrDefault(Guid.Empty) ?? Guid.Empty;

    public static string Info(XElement node, string name, string fallback = "")
        => node.Element("Info")?.Element(name).ValueOrDefault(fallback) ?? fallback;

    /// <summary>
    ///  Level from a "-1,a,b" path: the number of ids after the root.
    /// </summary>
    public static int LevelFromPath(string? path) => string.IsNullOrEmpty(path) ? 0 : path.Split(',').Length - 1;
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E01", "LanguageSerializer", "Language")]
public class LanguageSerializer : SyncSerializerBase<ILanguage>, ISyncSerializer<ILanguage>
{
    private readonly ILocalizationService _service;

    public LanguageSerializer(IEntityService entityService, ILogger<LanguageSerializer> logger, ILocalizationService service)
        : base(entityService, logger) => _service = service;

    protected override SyncAttempt<XElement> SerializeCore(ILanguage item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, item.IsoCode, 0);
        var fallback = item.FallbackIsoCode ?? (item.FallbackLanguageId is int id ? _service.GetLanguageById(id)?.IsoCode : null);
        node.Add(new XElement("Info",
            new XElement("Name", item.CultureName),
            new XElement("IsDefault", item.IsDefault),
            new XElement("IsMandatory", item.IsMandatory),
            new XElement("Fallback", fallback ?? string.Empty)));
        return SyncXml.Done<ILanguage>(item.IsoCode, node);
    }

    protected override SyncAttempt<ILanguage> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var name = SyncXml.Info(node, "Name", node.GetAlias());
        var item = FindItem(node) ?? new Language(node.GetAlias(), name) { Key = node.GetKey() };
        item.CultureName = name;
        item.IsDefault = SyncXml.IsTrue(SyncXml.Info(node, "IsDefault", "false"));
        item.IsMandatory = SyncXml.IsTrue(SyncXml.Info(node, "IsMandatory", "false"));
        var fallback = SyncXml.Info(node, "Fallback");
        item.FallbackLanguageId = string.IsNullOrEmpty(fallback) ? null : _service.GetLanguageIdByIsoCode(fallback);
        item.FallbackIsoCode = string.IsNullOrEmpty(fallback) ? null : fallback;
        return SyncXml.Done(item.IsoCode, item);
    }

    public override ILanguage? FindItem(Guid key) => _service.GetAllLanguages().FirstOrDefault(x => x.Key == key);
    public override ILanguage? FindItem(string alias) => _service.GetLanguageByIsoCode(alias);
    public override ILanguage? FindItem(int id) => _service.GetLanguageById(id);
    public override string ItemAlias(ILanguage item) => item.IsoCode;
    public override void SaveItem(ILanguage item) => _service.Save(item);
    public override void DeleteItem(ILanguage item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E02", "DictionaryItemSerializer", "Dictionary")]
public class DictionaryItemSerializer : SyncSerializerBase<IDictionaryItem>, ISyncSerializer<IDictionaryItem>
{
    private readonly ILocalizationService _service;

    public DictionaryItemSerializer(IEntityService entityService, ILogger<DictionaryItemSerializer> logger, ILocalizationService service)
        : base(entityService, logger) => _service = service;

    protected override SyncAttempt<XElement> SerializeCore(IDictionaryItem item, SyncSerializerOptions options)
    {
        var level = 1;
        for (var parent = item.ParentId; parent is Guid key && _service.GetDictionaryItemById(key) is { } found; parent = found.ParentId) level++;

        var node = InitializeNode(item, item.ItemKey, level);
        node.Add(new XElement("Info", SyncXml.Parent(item.ParentId ?? Guid.Empty)));
        node.Add(new XElement("Translations", item.Translations
            .Select(x => (iso: _service.GetLanguageById(x.LanguageId)?.IsoCode ?? string.Empty, x.Value))
            .OrderBy(x => x.iso)
            .Select(x => new XElement("Translation", new XAttribute("Language", x.iso), x.Value))));
        return SyncXml.Done<IDictionaryItem>(item.ItemKey, node);
    }

    protected override SyncAttempt<IDictionaryItem> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var parentKey = SyncXml.ParentKey(node);
        Guid? parentId = parentKey == Guid.Empty ? null : parentKey;
        if (parentId is not null && _service.GetDictionaryItemById(parentKey) is null) return SyncXml.Fail<IDictionaryItem>($"Missing parent {parentKey}");

        var item = FindItem(node) ?? new DictionaryItem(parentId, node.GetAlias()) { Key = node.GetKey() };
        item.ParentId = parentId;
        var translations = new List<IDictionaryTranslation>();
        foreach (var translation in node.Element("Translations")?.Elements("Translation") ?? [])
        {
            var language = _service.GetLanguageByIsoCode(translation.Attribute("Language")?.Value);
            if (language is null) continue;
            var existing = item.Translations.FirstOrDefault(x => x.LanguageId == language.Id);
            if (existing is null) translations.Add(new DictionaryTranslation(language, translation.Value));
            else
            {
                existing.Value = translation.Value;
                translations.Add(existing);
            }
        }
        item.Translations = translations;
        return SyncXml.Done(item.ItemKey, item);
    }

    public override IDictionaryItem? FindItem(Guid key) => _service.GetDictionaryItemById(key);
    public override IDictionaryItem? FindItem(string alias) => _service.GetDictionaryItemByKey(alias);
    public override IDictionaryItem? FindItem(int id) => _service.GetDictionaryItemById(id);
    public override string ItemAlias(IDictionaryItem item) => item.ItemKey;
    public override void SaveItem(IDictionaryItem item) => _service.Save(item);
    public override void DeleteItem(IDictionaryItem item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E03", "DataTypeSerializer", "DataType")]
public class DataTypeSerializer : SyncSerializerBase<IDataType>, ISyncSerializer<IDataType>
{
    private readonly IDataTypeService _service;
    private readonly IConfigurationEditorJsonSerializer _jsonSerializer;
    private readonly IDataValueEditorFactory _valueEditorFactory;

    public DataTypeSerializer(IEntityService entityService, ILogger<DataTypeSerializer> logger, IDataTypeService service,
        IConfigurationEditorJsonSerializer jsonSerializer, IDataValueEditorFactory valueEditorFactory)
        : base(entityService, logger)
    {
        _service = service;
        _jsonSerializer = jsonSerializer;
        _valueEditorFactory = valueEditorFactory;
    }

    protected override SyncAttempt<XElement> SerializeCore(IDataType item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, item.Name ?? string.Empty, item.Level);
        node.Add(new XElement("Info",
            new XElement("Name", item.Name),
            new XElement("EditorAlias", item.EditorAlias),
            new XElement("DatabaseType", item.DatabaseType),
            SyncXml.Parent(item.ParentId > 0 ? entityService.Get(item.ParentId)?.Key ?? Guid.Empty : Guid.Empty)));
        node.Add(new XElement("Config", new XCData(_jsonSerializer.Serialize(item.Configuration))));
        return SyncXml.Done<IDataType>(item.Name ?? string.Empty, node);
    }

    protected override SyncAttempt<IDataType> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var parentKey = SyncXml.ParentKey(node);
        var parentId = parentKey == Guid.Empty ? CoreConstants.System.Root : entityService.Get(parentKey)?.Id ?? CoreConstants.System.Root;
        var editorAlias = SyncXml.Info(node, "EditorAlias");
        var item = FindItem(node);
        if (item is null || item.EditorAlias != editorAlias)
        {
            // Umbraco's property editors live in Infrastructure (not here): a plain editor keeps the alias.
            var editor = new DataEditor(_valueEditorFactory, EditorType.PropertyValue) { Alias = editorAlias };
            if (item is null) item = new DataType(editor, _jsonSerializer, parentId) { Key = node.GetKey() };
            else item.Editor = editor;
        }

        item.Name = SyncXml.Info(node, "Name", node.GetAlias());
        item.ParentId = parentId;
        item.DatabaseType = Enum.TryParse<ValueStorageType>(SyncXml.Info(node, "DatabaseType"), out var storage) ? storage : ValueStorageType.Ntext;
        var config = node.Element("Config")?.Value;
        if (!string.IsNullOrWhiteSpace(config) && config != "null")
            item.Configuration = item.Editor!.GetConfigurationEditor().FromDatabase(config, _jsonSerializer);
        return SyncXml.Done(item.Name ?? string.Empty, item);
    }

    public override IDataType? FindItem(Guid key) => _service.GetDataType(key);
    public override IDataType? FindItem(string alias) => _service.GetDataType(alias);
    public override IDataType? FindItem(int id) => _service.GetDataType(id);
    public override string ItemAlias(IDataType item) => item.Name ?? string.Empty;
    public override void SaveItem(IDataType item) => _service.Save(item);
    public override void DeleteItem(IDataType item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E04", "TemplateSerializer", "Template")]
public class TemplateSerializer : SyncSerializerBase<ITemplate>, ISyncSerializer<ITemplate>
{
    private readonly IFileService _service;
    private readonly IShortStringHelper _shortStringHelper;

    public TemplateSerializer(IEntityService entityService, ILogger<TemplateSerializer> logger, IFileService service, IShortStringHelper shortStringHelper)
        : base(entityService, logger)
    {
        _service = service;
        _shortStringHelper = shortStringHelper;
    }

    protected override SyncAttempt<XElement> SerializeCore(ITemplate item, SyncSerializerOptions options)
    {
        var master = item.MasterTemplateAlias is string alias ? _service.GetTemplate(alias) : null;
        var node = InitializeNode(item, item.Alias, SyncXml.LevelFromPath(item.Path));
        node.Add(new XElement("Info",
            new XElement("Name", item.Name),
            SyncXml.Parent(master?.Key ?? Guid.Empty),
            new XElement("Master", master?.Alias ?? string.Empty)));
        node.Add(new XElement("Content", new XCData(item.Content ?? string.Empty)));
        return SyncXml.Done<ITemplate>(item.Alias, node);
    }

    protected override SyncAttempt<ITemplate> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var masterKey = SyncXml.ParentKey(node);
        var master = masterKey == Guid.Empty ? null : _service.GetTemplate(masterKey) ?? _service.GetTemplate(SyncXml.Info(node, "Master"));
        if (masterKey != Guid.Empty && master is null) return SyncXml.Fail<ITemplate>($"Missing master {masterKey}");

        var name = SyncXml.Info(node, "Name", node.GetAlias());
        var item = FindItem(node) ?? new Template(_shortStringHelper, name, node.GetAlias()) { Key = node.GetKey() };
        item.Name = name;
        item.Content = node.Element("Content")?.Value;
        if (item.MasterTemplateAlias != master?.Alias) item.SetMasterTemplate(master);
        return SyncXml.Done(item.Alias, item);
    }

    public override ITemplate? FindItem(Guid key) => _service.GetTemplate(key);
    public override ITemplate? FindItem(string alias) => _service.GetTemplate(alias);
    public override ITemplate? FindItem(int id) => _service.GetTemplate(id);
    public override string ItemAlias(ITemplate item) => item.Alias;
    public override void SaveItem(ITemplate item) => _service.SaveTemplate(item);
    public override void DeleteItem(ITemplate item) => _service.DeleteTemplate(item.Alias);
}

/// <summary>
///  Shared by document, media and member types: name, icon, flags, parent, compositions and the
///  type's own properties (with their data type and group).
/// </summary>
public abstract class ContentTypeBaseSerializer<TObject> : SyncSerializerBase<TObject>, ISyncSerializer<TObject>
    where TObject : class, IContentTypeComposition
{
    private readonly IContentTypeBaseService<TObject> _service;
    private readonly IDataTypeService _dataTypeService;
    protected readonly IShortStringHelper shortStringHelper;

    protected ContentTypeBaseSerializer(IEntityService entityService, ILogger<SyncSerializerBase<TObject>> logger,
        IContentTypeBaseService<TObject> service, IDataTypeService dataTypeService, IShortStringHelper shortStringHelper)
        : base(entityService, logger)
    {
        _service = service;
        _dataTypeService = dataTypeService;
        this.shortStringHelper = shortStringHelper;
    }

    protected abstract TObject CreateItem(int parentId);

    protected virtual void SerializeInfo(TObject item, XElement info) { }

    protected virtual void DeserializeInfo(TObject item, XElement node) { }

    protected override SyncAttempt<XElement> SerializeCore(TObject item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, item.Alias, item.Level);
        var info = new XElement("Info",
            new XElement("Name", item.Name),
            new XElement("Icon", item.Icon),
            new XElement("Description", item.Description ?? string.Empty),
            new XElement("AllowAtRoot", item.AllowedAsRoot),
            new XElement("IsElement", item.IsElement),
            new XElement("Variations", item.Variations),
            SyncXml.Parent(item.ParentId > 0 ? entityService.Get(item.ParentId)?.Key ?? Guid.Empty : Guid.Empty),
            new XElement("Compositions", item.ContentTypeComposition.OrderBy(x => x.Alias)
                .Select(x => new XElement("Composition", new XAttribute("Key", x.Key), x.Alias))));
        SerializeInfo(item, info);
        node.Add(info);
        node.Add(new XElement("GenericProperties", item.PropertyTypes.OrderBy(x => x.Alias).Select(x =>
        {
            var group = item.PropertyGroups.FirstOrDefault(g => g.PropertyTypes?.Any(p => p.Alias == x.Alias) == true);
            return new XElement("GenericProperty",
                new XAttribute("Key", x.Key),
                new XElement("Name", x.Name),
                new XElement("Alias", x.Alias),
                new XElement("Definition", _dataTypeService.GetDataType(x.DataTypeId)?.Key ?? x.DataTypeKey),
                new XElement("Type", x.PropertyEditorAlias),
                new XElement("Mandatory", x.Mandatory),
                new XElement("Variations", x.Variations),
                new XElement("Tab", new XAttribute("Alias", group?.Alias ?? string.Empty), group?.Name ?? string.Empty));
        })));
        return SyncXml.Done<TObject>(item.Alias, node);
    }

    /// <summary>
    ///  Compositions and data types that are not here yet are left out; the second pass adds them.
    /// </summary>
    protected override SyncAttempt<TObject> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var parentKey = SyncXml.ParentKey(node);
        var parentId = parentKey == Guid.Empty ? CoreConstants.System.Root : entityService.Get(parentKey)?.Id ?? CoreConstants.System.Root;
        var item = FindItem(node);
        if (item is null)
        {
            item = CreateItem(parentId);
            item.Key = node.GetKey();
        }

        item.Alias = node.GetAlias();
        item.Name = SyncXml.Info(node, "Name", node.GetAlias());
        item.Icon = SyncXml.Info(node, "Icon");
        item.Description = SyncXml.Info(node, "Description");
        item.AllowedAsRoot = SyncXml.IsTrue(SyncXml.Info(node, "AllowAtRoot"));
        item.IsElement = SyncXml.IsTrue(SyncXml.Info(node, "IsElement"));
        item.Variations = Enum.TryParse<ContentVariation>(SyncXml.Info(node, "Variations"), out var variations) ? variations : ContentVariation.Nothing;
        item.ParentId = parentId;

        var compositions = node.Element("Info")?.Element("Compositions")?.Elements("Composition")
            .Select(x => FindItem(x.Attribute("Key").ValueOrDefault(Guid.Empty)) ?? FindItem(x.Value))
            .OfType<TObject>().ToList() ?? [];
        foreach (var gone in item.ContentTypeComposition.Where(x => compositions.All(c => c.Key != x.Key)).ToList())
            item.RemoveContentType(gone.Alias);
        foreach (var composition in compositions.Where(x => !item.ContentTypeCompositionExists(x.Alias)))
            item.AddContentType(composition);

        var properties = node.Element("GenericProperties")?.Elements("GenericProperty").ToList() ?? [];
        foreach (var gone in item.PropertyTypes.Where(x => properties.All(p => p.Element("Alias")?.Value != x.Alias)).ToList())
            item.RemovePropertyType(gone.Alias);
        foreach (var property in properties)
        {
            var dataType = _dataTypeService.GetDataType(property.Element("Definition").ValueOrDefault(Guid.Empty));
            if (dataType is null) continue;

            var alias = property.Element("Alias")?.Value ?? string.Empty;
            var propertyType = item.PropertyTypes.FirstOrDefault(x => x.Alias == alias);
            if (propertyType is null)
            {
                propertyType = new PropertyType(shortStringHelper, dataType, alias) { Key = property.Attribute("Key").ValueOrDefault(Guid.NewGuid()) };
                var tab = property.Element("Tab");
                var groupAlias = tab?.Attribute("Alias")?.Value;
                if (string.IsNullOrEmpty(groupAlias)) item.AddPropertyType(propertyType);
                else item.AddPropertyType(propertyType, groupAlias, tab!.Value);
            }
            propertyType.DataTypeId = dataType.Id;
            propertyType.DataTypeKey = dataType.Key;
            propertyType.Name = property.Element("Name")?.Value ?? alias;
            propertyType.Mandatory = SyncXml.IsTrue(property.Element("Mandatory")?.Value);
            propertyType.Variations = Enum.TryParse<ContentVariation>(property.Element("Variations")?.Value, out var propertyVariations) ? propertyVariations : ContentVariation.Nothing;
        }

        DeserializeInfo(item, node);
        return SyncXml.Done(item.Alias, item);
    }

    public override TObject? FindItem(Guid key) => _service.Get(key);
    public override TObject? FindItem(string alias) => _service.Get(alias);
    public override TObject? FindItem(int id) => _service.Get(id);
    public override string ItemAlias(TObject item) => item.Alias;
    public override void SaveItem(TObject item) => _service.Save(item);
    public override void DeleteItem(TObject item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E05", "ContentTypeSerializer", "ContentType")]
public class ContentTypeSerializer : ContentTypeBaseSerializer<IContentType>
{
    private readonly IFileService _fileService;

    public ContentTypeSerializer(IEntityService entityService, ILogger<ContentTypeSerializer> logger, IContentTypeService service,
        IDataTypeService dataTypeService, IShortStringHelper shortStringHelper, IFileService fileService)
        : base(entityService, logger, service, dataTypeService, shortStringHelper)
        => _fileService = fileService;

    protected override IContentType CreateItem(int parentId) => new ContentType(shortStringHelper, parentId);

    /// <summary>
    ///  The allowed templates and the default one, by alias.
    /// </summary>
    protected override void SerializeInfo(IContentType item, XElement info)
    {
        info.Add(new XElement("DefaultTemplate", item.DefaultTemplate?.Alias ?? string.Empty));
        info.Add(new XElement("AllowedTemplates", (item.AllowedTemplates ?? []).OrderBy(x => x.Alias)
            .Select(x => new XElement("Template", new XAttribute("Key", x.Key), x.Alias))));
    }

    protected override void DeserializeInfo(IContentType item, XElement node)
    {
        item.AllowedTemplates = node.Element("Info")?.Element("AllowedTemplates")?.Elements("Template")
            .Select(x => _fileService.GetTemplate(x.Value)).OfType<ITemplate>().ToList() ?? [];
        var defaultTemplate = _fileService.GetTemplate(SyncXml.Info(node, "DefaultTemplate"));
        if (defaultTemplate is not null) item.SetDefaultTemplate(defaultTemplate);
    }
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E06", "MediaTypeSerializer", "MediaType")]
public class MediaTypeSerializer : ContentTypeBaseSerializer<IMediaType>
{
    public MediaTypeSerializer(IEntityService entityService, ILogger<MediaTypeSerializer> logger, IMediaTypeService service,
        IDataTypeService dataTypeService, IShortStringHelper shortStringHelper)
        : base(entityService, logger, service, dataTypeService, shortStringHelper)
    { }

    protected override IMediaType CreateItem(int parentId) => new MediaType(shortStringHelper, parentId);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E07", "MemberTypeSerializer", "MemberType")]
public class MemberTypeSerializer : ContentTypeBaseSerializer<IMemberType>
{
    public MemberTypeSerializer(IEntityService entityService, ILogger<MemberTypeSerializer> logger, IMemberTypeService service,
        IDataTypeService dataTypeService, IShortStringHelper shortStringHelper)
        : base(entityService, logger, service, dataTypeService, shortStringHelper)
    { }

    protected override IMemberType CreateItem(int parentId) => new MemberType(shortStringHelper, parentId);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E08", "MacroSerializer", "Macro")]
public class MacroSerializer : SyncSerializerBase<IMacro>, ISyncSerializer<IMacro>
{
    private readonly IMacroService _service;
    private readonly IShortStringHelper _shortStringHelper;

    public MacroSerializer(IEntityService entityService, ILogger<MacroSerializer> logger, IMacroService service, IShortStringHelper shortStringHelper)
        : base(entityService, logger)
    {
        _service = service;
        _shortStringHelper = shortStringHelper;
    }

    protected override SyncAttempt<XElement> SerializeCore(IMacro item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, item.Alias, 0);
        node.Add(new XElement("Info",
            new XElement("Name", item.Name),
            new XElement("MacroSource", item.MacroSource),
            new XElement("UseInEditor", item.UseInEditor),
            new XElement("DontRender", item.DontRender),
            new XElement("CacheByPage", item.CacheByPage),
            new XElement("CacheByMember", item.CacheByMember),
            new XElement("CacheDuration", item.CacheDuration)));
        return SyncXml.Done<IMacro>(item.Alias, node);
    }

    protected override SyncAttempt<IMacro> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var item = FindItem(node) ?? new Macro(_shortStringHelper) { Key = node.GetKey() };
        item.Alias = node.GetAlias();
        item.Name = SyncXml.Info(node, "Name", node.GetAlias());
        item.MacroSource = SyncXml.Info(node, "MacroSource");
        item.UseInEditor = SyncXml.IsTrue(SyncXml.Info(node, "UseInEditor"));
        item.DontRender = SyncXml.IsTrue(SyncXml.Info(node, "DontRender"));
        item.CacheByPage = SyncXml.IsTrue(SyncXml.Info(node, "CacheByPage"));
        item.CacheByMember = SyncXml.IsTrue(SyncXml.Info(node, "CacheByMember"));
        item.CacheDuration = int.TryParse(SyncXml.Info(node, "CacheDuration"), out var duration) ? duration : 0;
        return SyncXml.Done(item.Alias, item);
    }

    public override IMacro? FindItem(Guid key) => _service.GetById(key);
    public override IMacro? FindItem(string alias) => _service.GetByAlias(alias);
    public override IMacro? FindItem(int id) => _service.GetById(id);
    public override string ItemAlias(IMacro item) => item.Alias;
    public override void SaveItem(IMacro item) => _service.Save(item);
    public override void DeleteItem(IMacro item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E09", "RelationTypeSerializer", "RelationType")]
public class RelationTypeSerializer : SyncSerializerBase<IRelationType>, ISyncSerializer<IRelationType>
{
    private readonly IRelationService _service;

    public RelationTypeSerializer(IEntityService entityService, ILogger<RelationTypeSerializer> logger, IRelationService service)
        : base(entityService, logger) => _service = service;

    protected override SyncAttempt<XElement> SerializeCore(IRelationType item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, item.Alias, 0);
        node.Add(new XElement("Info",
            new XElement("Name", item.Name),
            new XElement("IsBidirectional", item.IsBidirectional),
            new XElement("IsDependency", (item as IRelationTypeWithIsDependency)?.IsDependency ?? false),
            new XElement("ParentType", item.ParentObjectType?.ToString() ?? string.Empty),
            new XElement("ChildType", item.ChildObjectType?.ToString() ?? string.Empty)));
        return SyncXml.Done<IRelationType>(item.Alias, node);
    }

    protected override SyncAttempt<IRelationType> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        Guid? parentType = Guid.TryParse(SyncXml.Info(node, "ParentType"), out var p) ? p : null;
        Guid? childType = Guid.TryParse(SyncXml.Info(node, "ChildType"), out var c) ? c : null;
        var name = SyncXml.Info(node, "Name", node.GetAlias());
        var isDependency = SyncXml.IsTrue(SyncXml.Info(node, "IsDependency"));
        var item = FindItem(node) ?? new RelationType(name, node.GetAlias(), false, parentType, childType, isDependency) { Key = node.GetKey() };
        item.Name = name;
        item.IsBidirectional = SyncXml.IsTrue(SyncXml.Info(node, "IsBidirectional"));
        item.ParentObjectType = parentType;
        item.ChildObjectType = childType;
        if (item is IRelationTypeWithIsDependency withDependency) withDependency.IsDependency = isDependency;
        return SyncXml.Done(item.Alias, item);
    }

    public override IRelationType? FindItem(Guid key) => _service.GetRelationTypeById(key);
    public override IRelationType? FindItem(string alias) => _service.GetRelationTypeByAlias(alias);
    public override IRelationType? FindItem(int id) => _service.GetRelationTypeById(id);
    public override string ItemAlias(IRelationType item) => item.Alias;
    public override void SaveItem(IRelationType item) => _service.Save(item);
    public override void DeleteItem(IRelationType item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E0A", "MediaSerializer", "Media")]
public class MediaSerializer : SyncSerializerBase<IMedia>, ISyncSerializer<IMedia>
{
    private readonly IMediaService _service;
    private readonly SyncValueMapperCollection _mappers;

    public MediaSerializer(IEntityService entityService, ILogger<MediaSerializer> logger, IMediaService service, SyncValueMapperCollection mappers)
        : base(entityService, logger)
    {
        _service = service;
        _mappers = mappers;
    }

    protected override SyncAttempt<XElement> SerializeCore(IMedia item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, ItemAlias(item), item.Level);
        node.Add(ContentXml.Info(item, item.ParentId > 0 ? _service.GetById(item.ParentId)?.Key ?? Guid.Empty : Guid.Empty));
        node.Add(ContentXml.Properties(item, x => x.EditedValue, _mappers, options.GetCultures()));
        return SyncXml.Done<IMedia>(item.Name ?? string.Empty, node);
    }

    protected override SyncAttempt<IMedia> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var parentKey = SyncXml.ParentKey(node);
        var parent = parentKey == Guid.Empty ? null : _service.GetById(parentKey);
        if (parentKey != Guid.Empty && parent is null) return SyncXml.Fail<IMedia>($"Missing parent {parentKey}");
        var parentId = parent?.Id ?? CoreConstants.System.Root;

        var name = SyncXml.Info(node, "Name", node.GetAlias());
        var item = FindItem(node.GetKey());
        if (item is null)
        {
            try
            {
                item = _service.CreateMedia(name, parentId, SyncXml.Info(node, "ContentType"));
            }
            catch (ArgumentException)
            {
                return SyncXml.Fail<IMedia>($"Missing media type {SyncXml.Info(node, "ContentType")}");
            }
            item.Key = node.GetKey();
        }
        item.ParentId = parentId;
        ContentXml.ReadInfo(item, node.Element("Info"), name);
        ContentXml.ReadProperties(item, node.Element("Properties"), _mappers);
        return SyncXml.Done(name, item);
    }

    public override IMedia? FindItem(Guid key) => _service.GetById(key);
    public override IMedia? FindItem(string alias) => null;
    public override IMedia? FindItem(int id) => _service.GetById(id);
    public override string ItemAlias(IMedia item) => item.Name ?? item.Key.ToString();
    public override void SaveItem(IMedia item) => _service.Save(item);
    public override void DeleteItem(IMedia item) => _service.Delete(item);
}

[SyncSerializer("4C7E2C5E-7C1B-4F0E-9F4A-0D9C1A6B2E0B", "DomainSerializer", "Domain")]
public class DomainSerializer : SyncSerializerBase<IDomain>, ISyncSerializer<IDomain>
{
    private readonly IDomainService _service;
    private readonly IContentService _contentService;
    private readonly ILocalizationService _localizationService;

    public DomainSerializer(IEntityService entityService, ILogger<DomainSerializer> logger, IDomainService service,
        IContentService contentService, ILocalizationService localizationService)
        : base(entityService, logger)
    {
        _service = service;
        _contentService = contentService;
        _localizationService = localizationService;
    }

    protected override SyncAttempt<XElement> SerializeCore(IDomain item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, item.DomainName, 0);
        var root = item.RootContentId is int id ? _contentService.GetById(id) : null;
        node.Add(new XElement("Info",
            new XElement("IsWildcard", item.IsWildcard),
            new XElement("Language", item.LanguageIsoCode ?? string.Empty),
            new XElement("Root", new XAttribute("Key", root?.Key ?? Guid.Empty), root?.Name ?? string.Empty),
            new XElement("SortOrder", item.SortOrder)));
        return SyncXml.Done<IDomain>(item.DomainName, node);
    }

    protected override SyncAttempt<IDomain> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var rootKey = node.Element("Info")?.Element("Root")?.Attribute("Key").ValueOrDefault(Guid.Empty) ?? Guid.Empty;
        var root = rootKey == Guid.Empty ? null : _contentService.GetById(rootKey);
        if (rootKey != Guid.Empty && root is null) return SyncXml.Fail<IDomain>($"Missing root content {rootKey}");

        var language = SyncXml.Info(node, "Language");
        var item = FindItem(node) ?? new UmbracoDomain(node.GetAlias()) { Key = node.GetKey() };
        item.DomainName = node.GetAlias();
        item.RootContentId = root?.Id;
        item.LanguageId = _localizationService.GetLanguageIdByIsoCode(language);
        if (item is UmbracoDomain domain) domain.LanguageIsoCode = language;
        item.SortOrder = int.TryParse(SyncXml.Info(node, "SortOrder"), out var sortOrder) ? sortOrder : 0;
        return SyncXml.Done(item.DomainName, item);
    }

    public override IDomain? FindItem(Guid key) => _service.GetAll(true).FirstOrDefault(x => x.Key == key);
    public override IDomain? FindItem(string alias) => _service.GetByName(alias);
    public override IDomain? FindItem(int id) => _service.GetById(id);
    public override string ItemAlias(IDomain item) => item.DomainName;
    public override void SaveItem(IDomain item) => _service.Save(item);
    public override void DeleteItem(IDomain item) => _service.Delete(item);
}
