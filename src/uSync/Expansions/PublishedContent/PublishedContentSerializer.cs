using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.Core;
using uSync.Core.Mapping;
using uSync.Core.Serialization;
using uSync.Core.Serialization.Serializers;

namespace uSync.Expansions.PublishedContent;

/// <summary>
///  Version of the standard content serializer that saves the PublishedContent values
///  instead of the draft one.
/// </summary>
[SyncSerializer("556021A8-975C-44E1-9FEB-49DC386B5685", "PublishedContentSerializer", uSyncConstants.Serialization.Content)]
public class PublishedContentSerializer : ContentSerializer
{
    /// <summary>
    /// All dependencies pass straight to ContentSerializer; only property values, delete and
    /// schedule behaviour differ.
    /// </summary>
    public PublishedContentSerializer(
        IEntityService entityService,
        ILocalizationService localizationService,
        IRelationService relationService,
        IShortStringHelper shortStringHelper,
        ILogger<ContentSerializer> logger,
        IContentService contentService,
        IFileService fileService,
        SyncValueMapperCollection syncMappers,
        IUserService userService)
        : base(entityService, localizationService, relationService, shortStringHelper,
            logger, contentService, fileService, syncMappers, userService)
    { }

    /// <summary>
    ///  use the PublishedValue from the <see cref="IPropertyValue"/>, instead of the draft <see cref="IPropertyValue.EditedValue"/>
    /// </summary>
    protected override object? GetPropertyValue(IPropertyValue value)
        => value.PublishedValue;

    /// <summary>
    /// Delete the item (when doing import with clean settings)
    /// </summary>
    /// <remarks>
    /// uSync ignores trashed, because it assumes that they don't want them in the import which could be true.
    /// this override handles that it the item does exist and it is trashed.
    /// </remarks>
    public override void DeleteItem(IContent item)
    {
        // Unlike the handler, only the "siteUri" message is swallowed here; a duplicate-key
        // ArgumentNullException is rethrown.
        try
        {
            // moving to recycle bin is the same - works and is the version of this serializer
            contentService.MoveToRecycleBin(item, userId: -1);
        }
        catch (ArgumentNullException e)
        {
            // These are safe to ignore. We get them if we try to set a schedule
            // when the contentTypes etc are not there yet.
            // ScheduleSerializer is 2PassReload which handles it.                
            if (!e.Message.Contains("siteUri"))
                throw;
        }
    }

    /// <summary>
    ///  Serialize schedule, but only include the changes that are going to happen
    ///   in the future
    /// </summary>
    /// <remarks>
    ///  this is to stop the schedule being deleted (implictly) on the next restore. 
    ///  
    ///  if the schedule is already done we don't need to save it. 
    /// </remarks>
    protected override XElement? SerializeSchedule(IContent item, SyncSerializerOptions options)
    {
        // With no "releaseDate" setting the default is DateTime.MinValue, which is always in the
        // past, so the base schedule is used. The comparison is against local time.
        var releaseDate = options.GetSetting("releaseDate", DateTime.MinValue);
        if (releaseDate < DateTime.Now) return base.SerializeSchedule(item, options);

        // Only cultures that pass this filter get a release entry.
        var cultures = options.GetCultures();

        var xels = new XElement("Schedule");
        // Invariant content has no cultures, so it gets a single release entry with an empty
        // culture.
        if (!item.AvailableCultures.Any())
        {
            xels.Add(new XElement("ContentSchedule",
                new XAttribute("Key", Guid.NewGuid()),
                new XElement("Culture", string.Empty),
                new XElement("Action", ContentScheduleAction.Release),
                new XElement("Date", releaseDate)));

            return xels;
        }

        // Sorting keeps entries in the same order on each export. The keys are new Guids every
        // time, so the output still differs between runs.
        foreach (var culture in item.AvailableCultures.OrderBy(x => x))
        {
            if (cultures.IsValid(culture))
            {
                xels.Add(new XElement("ContentSchedule",
                     new XAttribute("Key", Guid.NewGuid()),
                     new XElement("Culture", culture),
                     new XElement("Action", ContentScheduleAction.Release),
                     new XElement("Date", releaseDate)));
            }
        }
        // If no culture passes the filter, this is an empty Schedule element. It is not null.
        return xels;
    }
}
