// Stand-in for the sync library's uSync.Core.Serialization.Serializers namespace (not available
// here): the content serializer that the add-on's published-content serializer derives from.
// Writing content to XML and reading it back is left to later work.
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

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
        => throw new NotSupportedException("Content serialization is not done by this stand-in yet.");

    protected override SyncAttempt<IContent> DeserializeCore(XElement node, SyncSerializerOptions options)
        => throw new NotSupportedException("Content deserialization is not done by this stand-in yet.");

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
