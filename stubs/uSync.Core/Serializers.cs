// Stand-in for the sync library's uSync.Core.Serialization.Serializers namespace (not available
// here): the content serializer that the add-on's published-content serializer derives from. It
// writes a document's name, parent, type, template, property values (through GetPropertyValue and
// the value mappers) and schedule, and reads them back through the content service.
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

using uSync.Core.Mapping;
using uSync.Core.Models;

namespace uSync.Core.Serialization.Serializers;

[SyncSerializer("5F1D3B7E-1E3A-4C5B-9D63-2B8C1A0F4E11", "ContentSerializer", uSyncConstants.Serialization.Content)]
public class ContentSerializer : SyncSerializerBase<IContent>, ISyncSerializer<IContent>
{
    protected readonly ILocalizationService localizationService;
    protected readonly IRelationService relationService;
    protected readonly IShortStringHelper shortStringHelper;
    protected readonly IContentService contentService;
    protected readonly IFileService fileService;
    protected readonly SyncValueMapperCollection syncMappers;
    protected readonly IUserService userService;

    public ContentSerializer(
        IEntityService entityService,
        ILocalizationService localizationService,
        IRelationService relationService,
        IShortStringHelper shortStringHelper,
        ILogger<ContentSerializer> logger,
        IContentService contentService,
        IFileService fileService,
        SyncValueMapperCollection syncMappers,
        IUserService userService)
        : base(entityService, logger)
    {
        this.localizationService = localizationService;
        this.relationService = relationService;
        this.shortStringHelper = shortStringHelper;
        this.contentService = contentService;
        this.fileService = fileService;
        this.syncMappers = syncMappers;
        this.userService = userService;
    }

    protected override SyncAttempt<XElement> SerializeCore(IContent item, SyncSerializerOptions options)
    {
        var node = InitializeNode(item, ItemAlias(item), item.Level);
        var parentKey = item.ParentId > 0 ? contentService.GetById(item.ParentId)?.Key ?? Guid.Empty : Guid.Empty;
        var info = ContentXml.Info(item, parentKey);
        info.Add(new XElement("Template", item.TemplateId is int id ? fileService.GetTemplate(id)?.Alias : string.Empty));
        node.Add(info);
        node.Add(ContentXml.Properties(item, GetPropertyValue, syncMappers, options.GetCultures()));
        if (SerializeSchedule(item, options) is { } schedule) node.Add(schedule);
        return SyncAttempt<XElement>.Succeed(item.Name ?? string.Empty, node, typeof(IContent), ChangeType.Export);
    }

    protected override SyncAttempt<IContent> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        var info = node.Element("Info");
        var parentKey = info?.Element("Parent")?.Attribute("Key").ValueOrDefault(Guid.Empty) ?? Guid.Empty;
        var parentId = Umbraco.Cms.Core.Constants.System.Root;
        if (parentKey != Guid.Empty)
        {
            var parent = contentService.GetById(parentKey);
            if (parent is null) return SyncAttempt<IContent>.SucceedIf(false, $"Missing parent {parentKey}", default, typeof(IContent), ChangeType.NoChange);
            parentId = parent.Id;
        }

        var name = info?.Element("Name").ValueOrDefault(node.GetAlias()) ?? node.GetAlias();
        var item = FindItem(node.GetKey());
        if (item is null)
        {
            var type = info?.Element("ContentType").ValueOrDefault(string.Empty) ?? string.Empty;
            try
            {
                item = contentService.Create(name, parentId, type);
            }
            catch (ArgumentException)
            {
                return SyncAttempt<IContent>.SucceedIf(false, $"Missing content type {type}", default, typeof(IContent), ChangeType.NoChange);
            }
            item.Key = node.GetKey();
        }
        else if (item.ParentId != parentId)
        {
            item.ParentId = parentId;
        }

        ContentXml.ReadInfo(item, info, name);
        var template = info?.Element("Template").ValueOrDefault(string.Empty);
        item.TemplateId = string.IsNullOrEmpty(template) ? null : fileService.GetTemplate(template)?.Id;
        ContentXml.ReadProperties(item, node.Element("Properties"), syncMappers);
        return SyncAttempt<IContent>.Succeed(name, item, typeof(IContent), ChangeType.Import);
    }

    /// <summary>
    ///  The value written for a property: the draft (edited) value.
    /// </summary>
    protected virtual object? GetPropertyValue(IPropertyValue value)
        => value.EditedValue;

    /// <summary>
    ///  The item's schedule: one ContentSchedule element (Key, Culture, Action, Date) per entry
    ///  whose culture is allowed by the options; null when there is nothing scheduled.
    /// </summary>
    protected virtual XElement? SerializeSchedule(IContent item, SyncSerializerOptions options)
    {
        var schedule = contentService.GetContentScheduleByContentId(item.Id);
        if (schedule is null || schedule.FullSchedule.Count == 0) return null;

        var cultures = options.GetCultures();
        var node = new XElement("Schedule");
        foreach (var entry in schedule.FullSchedule.OrderBy(x => x.Culture).ThenBy(x => x.Date))
        {
            if (!string.IsNullOrEmpty(entry.Culture) && !cultures.IsValid(entry.Culture)) continue;

            node.Add(new XElement("ContentSchedule",
                new XAttribute("Key", entry.Id),
                new XElement("Culture", entry.Culture),
                new XElement("Action", entry.Action),
                new XElement("Date", entry.Date)));
        }
        return node;
    }

    public override IContent? FindItem(Guid key) => contentService.GetById(key);

    public override IContent? FindItem(int id) => contentService.GetById(id);

    /// <summary>
    ///  Content has no unique alias, so it can't be found by one.
    /// </summary>
    public override IContent? FindItem(string alias) => null;

    public override string ItemAlias(IContent item) => item.Name ?? item.Key.ToString();

    public override void SaveItem(IContent item) => contentService.Save(item);

    public override void DeleteItem(IContent item) => contentService.Delete(item);
}
