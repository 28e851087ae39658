using Microsoft.Extensions.Logging;

using System;

using Umbraco.Extensions;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.BackOffice.SyncHandlers;
using uSync.BackOffice.SyncHandlers.Handlers;

using uSync.Core;
using uSync.Core.Serialization;

namespace uSync.Expansions.PublishedContent;

/// <summary>
///  Sync handler for published content
/// </summary>
[SyncHandler("PublishedContentHandler", "Published Content", "Content", 1210,
    IsTwoPass = true,
    EntityType = "document",
    Icon = "icon-document usync-addon-icon color-orange")]
public class PublishedContentHandler : ContentHandler
{
    private readonly IContentService contentService;

    /// <summary>
    /// Replaces the base content serializer with the one registered as
    /// "PublishedContentSerializer"; if none has that name, serializer is null.
    /// </summary>
    public PublishedContentHandler(
        ILogger<PublishedContentHandler> logger,
        IEntityService entityService,
        IContentService contentService,
        AppCaches appCaches,
        IShortStringHelper shortStringHelper,
        SyncFileService syncFileService,
        uSyncEventService uSyncEventService,
        uSyncConfigService uSyncConfigService,
        ISyncItemFactory syncItemFactory)
        : base(logger, entityService, contentService, appCaches, shortStringHelper,
              syncFileService, uSyncEventService, uSyncConfigService, syncItemFactory)
    {
        this.contentService = contentService;

        // We can replace the serializer, if (when?) we have multiple serializers.
        serializer = itemFactory.GetSerializers<IContent>()
            .FirstOrDefault(x => x.Name == "PublishedContentSerializer");
    }

    /// <inheritdoc />
    protected override void DeleteViaService(IContent item)
    {
        // Items go to the recycle bin rather than being deleted, so they stay recoverable. Only
        // ArgumentNullException is filtered, and only by message text; any other exception
        // propagates.
        try
        {
            // moving to recycle bin is the same - works and is the version of this handler
            contentService.MoveToRecycleBin(item, userId: -1);
        }
        catch (ArgumentNullException e)
        {
            // These are safe to ignore. We get them if we try to set a schedule
            // when the contentTypes etc are not there yet.
            // ScheduleSerializer is 2PassReload which handles it.                
            if (!e.Message.Contains("siteUri") && !e.Message.Contains("Cannot insert duplicate key"))
                throw;
        }
    }
}
