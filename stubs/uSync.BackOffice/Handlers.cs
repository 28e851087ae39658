// Stand-in for the sync library's uSync.BackOffice.SyncHandlers.Handlers namespace (not available
// here): the content handler that the add-on's published-content handler derives from (every
// document not in the recycle bin, parents first; children for clean markers).
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.Core;

namespace uSync.BackOffice.SyncHandlers.Handlers;

[SyncHandler("ContentHandler", "Content", "Content", 1200,
    IsTwoPass = true,
    EntityType = Umbraco.Cms.Core.Constants.UdiEntityType.Document,
    Icon = "icon-document")]
public class ContentHandler : SyncHandlerBase<IContent, IContentService>, ISyncHandler
{
    private readonly IContentService _contentService;

    public ContentHandler(
        ILogger<ContentHandler> logger,
        IEntityService entityService,
        IContentService contentService,
        AppCaches appCaches,
        IShortStringHelper shortStringHelper,
        SyncFileService syncFileService,
        uSyncEventService uSyncEventService,
        uSyncConfigService uSyncConfigService,
        ISyncItemFactory syncItemFactory)
        : base(logger, entityService, appCaches, shortStringHelper,
              syncFileService, uSyncEventService, uSyncConfigService, syncItemFactory)
    {
        _contentService = contentService;

        // the plain content serializer, when there are several for content.
        serializer = itemFactory.GetSerializers<IContent>().FirstOrDefault(x => x.Name == "ContentSerializer")
            ?? serializer;
    }

    public override string Group => uSyncBackOfficeConstants.Groups.Content;

    protected override IEnumerable<IContent> GetAllItems()
        => _contentService.GetPagedDescendants(Umbraco.Cms.Core.Constants.System.Root, 0, int.MaxValue, out _)
            .Where(x => !x.Trashed).OrderBy(x => x.Level).ThenBy(x => x.SortOrder);

    protected override IEnumerable<IContent> GetChildren(IContent item)
        => _contentService.GetPagedChildren(item.Id, 0, int.MaxValue, out _);

    /// <summary>
    ///  Removes an item that is gone from the import.
    /// </summary>
    protected override void DeleteViaService(IContent item)
        => _contentService.Delete(item);
}
