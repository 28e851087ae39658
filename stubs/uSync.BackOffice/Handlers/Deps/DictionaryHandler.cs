// Stand-in for the sync library's dictionary handler (not available here): the smallest
// handler for its entity type, so that its dependencies can be looked up through the handler base.
using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.Core;

namespace uSync.BackOffice.SyncHandlers.Handlers;

[SyncHandler("DictionaryHandler", "Dictionary", "Dictionary", 6, EntityType = Constants.UdiEntityType.DictionaryItem, Icon = "icon-book-alt")]
public class DictionaryHandler : SyncHandlerBase<IDictionaryItem, ILocalizationService>, ISyncHandler
{
    public DictionaryHandler(ILogger<DictionaryHandler> logger, IEntityService entityService, AppCaches appCaches,
        IShortStringHelper shortStringHelper, SyncFileService syncFileService, uSyncEventService eventService,
        uSyncConfigService configService, ISyncItemFactory itemFactory)
        : base(logger, entityService, appCaches, shortStringHelper, syncFileService, eventService, configService, itemFactory)
    { }
}
