using Microsoft.Extensions.Logging;

using System.IO;

using uSync.BackOffice;
using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.BackOffice.SyncHandlers;
using uSync.Core;

using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Physical;

/// <summary>
///  sync handler for working with physical media files. 
/// </summary>
/// <remarks>
///  this treats media files in anunusual way, because there is no umbraco object associated with them. 
/// </remarks>
[SyncHandler("MediaFileHandler", "Inline Media", "mediaFile", 1201,
    Icon = "icon-picture",
    EntityType = "media-file")]
public class MediaFileHandler : SyncHandlerBase<MediaFile, IMediaService>, ISyncHandler
{
    /// <summary>
    /// Listed with the settings group, not content or media.
    /// </summary>
    public override string Group =>
        uSyncBackOfficeConstants.Groups.Settings;

    public MediaFileHandler(
        ILogger<MediaFileHandler> logger,
        IEntityService entityService,
        AppCaches appCaches,
        IShortStringHelper shortStringHelper,
        SyncFileService syncFileService,
        uSyncEventService uSyncEventService,
        uSyncConfigService uSyncConfigService,
        ISyncItemFactory syncItemFactory)
    : base(logger, entityService, appCaches, shortStringHelper,
              syncFileService, uSyncEventService, uSyncConfigService, syncItemFactory)
    { }

    // get a guid from the path. 
    protected override string GetItemPath(MediaFile item, bool useGuid, bool isFlat)
        => item.FilePath.GetDeterministicHashCode().ToGuid().ToString();

    /// <summary>
    /// Display name is the file name only, without folders.
    /// </summary>
    protected override string GetItemName(MediaFile item)
        => Path.GetFileName(item.FilePath);
}
