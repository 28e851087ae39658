/*
 * Bridges Umbraco notifications to SyncCacheService using one fixed options object for the
 * Publisher set, with Reload and Save on. At startup it initializes the cache, but only at the Run
 * runtime level. Saved content, media, member and data types are cached in the background, and
 * deleted ones are cleared. Content and media tree changes are recached in the background. When
 * the application stops, it awaits a background save.
 */
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Notifications;

namespace uSync.Expansions.Core.Cache;

public class uSyncCacheServiceAppStartingHandler :
    INotificationHandler<UmbracoApplicationStartingNotification>,
    INotificationAsyncHandler<UmbracoApplicationStoppingNotification>,
    INotificationHandler<ContentTypeSavedNotification>,
    INotificationHandler<ContentTypeDeletedNotification>,
    INotificationHandler<MediaTypeSavedNotification>,
    INotificationHandler<MediaTypeDeletedNotification>,
    INotificationHandler<MemberTypeSavedNotification>,
    INotificationHandler<MemberTypeDeletedNotification>,
    INotificationHandler<DataTypeSavedNotification>,
    INotificationHandler<DataTypeDeletedNotification>,
    INotificationHandler<ContentTreeChangeNotification>,
    INotificationHandler<MediaTreeChangeNotification>
{
    private readonly SyncCacheService _cacheService;
    private readonly SyncCacheOptions _syncCacheOptions;

    public uSyncCacheServiceAppStartingHandler(SyncCacheService cacheService)
    {
        _cacheService = cacheService; 
        _syncCacheOptions = new SyncCacheOptions
        {
            SetName = "Publisher",
            Reload = true,
            Save = true
        };
    }

    public void Handle(UmbracoApplicationStartingNotification notification)
    {
        // At any other runtime level, such as during install or upgrade, the cache is not
        // initialized.
        if (notification.RuntimeLevel == Umbraco.Cms.Core.RuntimeLevel.Run)
        {
            _cacheService.InitializeCache();
        }
    }

    public void Handle(MediaTreeChangeNotification notification)
    {
        _cacheService.BackgroundCacheTreeItems(notification.Changes, _syncCacheOptions);
    }

    public void Handle(ContentTreeChangeNotification notification)
    {
        _cacheService.BackgroundCacheTreeItems(notification.Changes, _syncCacheOptions);
    }

    public void Handle(ContentTypeSavedNotification notification)
        => _cacheService.BackgroundCacheItems(notification.SavedEntities, _syncCacheOptions);

    /// <summary>
    /// Deletions call ClearCaches directly rather than a background method.
    /// </summary>
    public void Handle(ContentTypeDeletedNotification notification)
        => _cacheService.ClearCaches(notification.DeletedEntities, _syncCacheOptions);

    public void Handle(MediaTypeSavedNotification notification)
        => _cacheService.BackgroundCacheItems(notification.SavedEntities, _syncCacheOptions);

    public void Handle(MediaTypeDeletedNotification notification)
        => _cacheService.ClearCaches(notification.DeletedEntities, _syncCacheOptions);

    public void Handle(MemberTypeSavedNotification notification)
        => _cacheService.BackgroundCacheItems(notification.SavedEntities, _syncCacheOptions);

    public void Handle(MemberTypeDeletedNotification notification)
        => _cacheService.ClearCaches(notification.DeletedEntities, _syncCacheOptions);

    public void Handle(DataTypeSavedNotification notification)
        => _cacheService.BackgroundCacheItems(notification.SavedEntities, _syncCacheOptions);

    public void Handle(DataTypeDeletedNotification notification)
        => _cacheService.ClearCaches(notification.DeletedEntities, _syncCacheOptions);

    /// <summary>
    /// Awaiting here makes the stopping notification wait until the save task completes.
    /// </summary>
    public async Task HandleAsync(UmbracoApplicationStoppingNotification notification, CancellationToken cancellationToken)
        => await _cacheService.SaveCacheInBackground(_syncCacheOptions);
}
