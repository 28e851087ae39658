// Stand-in for Umbraco 13's MediaService (its media repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): media held as real Umbraco.Cms.Core Media
// objects in the shared in-memory store; media files on disk in the site's media folder.
using Microsoft.Extensions.Options;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Persistence.Querying;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Services.Changes;

namespace Stubs.Services;

public partial class InMemoryMediaService : InMemoryServiceBase
{
    private readonly IHostingEnvironment _hostingEnvironment;
    private readonly IOptionsMonitor<GlobalSettings> _globalSettings;

    public InMemoryMediaService(InMemoryUmbracoStore store, IEventAggregator eventAggregator, IHostingEnvironment hostingEnvironment, IOptionsMonitor<GlobalSettings> globalSettings)
        : base(store, eventAggregator)
    {
        _hostingEnvironment = hostingEnvironment;
        _globalSettings = globalSettings;
    }

    private List<IMedia> Items(Func<IMedia, bool>? where = null) => Store.All(where);

    public IMedia? GetById(int id) => Store.Get<IMedia>(id);

    public IMedia? GetById(Guid key) => Store.Get<IMedia>(key);

    public IEnumerable<IMedia> GetByIds(IEnumerable<int> ids) => Items(x => ids.Contains(x.Id));

    public IEnumerable<IMedia> GetByIds(IEnumerable<Guid> ids) => Items(x => ids.Contains(x.Key));

    public IEnumerable<IMedia> GetRootMedia() => Items(x => x.ParentId == Constants.System.Root);

    public IMedia? GetParent(int id) => GetById(id) is { } media ? GetParent(media) : null;

    public IMedia? GetParent(IMedia media) => media.ParentId <= 0 ? null : GetById(media.ParentId);

    public bool HasChildren(int id) => CountChildren(id) > 0;

    public int CountChildren(int parentId, string? mediaTypeAlias = null)
        => Items(x => x.ParentId == parentId && (mediaTypeAlias == null || x.ContentType.Alias == mediaTypeAlias)).Count;

    public int CountDescendants(int parentId, string? mediaTypeAlias = null)
        => Store.Descendants<IMedia>(parentId).Count(x => mediaTypeAlias == null || x.ContentType.Alias == mediaTypeAlias);

    public IEnumerable<IMedia> GetPagedChildren(int id, long pageIndex, int pageSize, out long totalRecords, IQuery<IMedia>? filter = null, Ordering? ordering = null)
        => Page(Items(x => x.ParentId == id), pageIndex, pageSize, out totalRecords, filter);

    public IEnumerable<IMedia> GetPagedDescendants(int id, long pageIndex, int pageSize, out long totalRecords, IQuery<IMedia>? filter = null, Ordering? ordering = null)
        => Page(Store.Descendants<IMedia>(id).OrderBy(x => x.Level).ThenBy(x => x.SortOrder), pageIndex, pageSize, out totalRecords, filter);

    public IMedia CreateMedia(string name, Guid parentId, string mediaTypeAlias, int userId = Constants.Security.SuperUserId)
        => CreateMedia(name, GetById(parentId)?.Id ?? throw new ArgumentException("No media with key " + parentId, nameof(parentId)), mediaTypeAlias, userId);

    public IMedia CreateMedia(string? name, int parentId, string mediaTypeAlias, int userId = Constants.Security.SuperUserId)
        => new Media(name, parentId, GetMediaType(mediaTypeAlias)) { CreatorId = userId };

    public IMedia CreateMedia(string name, IMedia? parent, string mediaTypeAlias, int userId = Constants.Security.SuperUserId)
        => parent == null
            ? throw new ArgumentNullException(nameof(parent))
            : new Media(name, parent, GetMediaType(mediaTypeAlias)) { CreatorId = userId };

    private IMediaType GetMediaType(string alias)
        => Store.Find<IMediaType>(x => x.Alias == alias) ?? throw new ArgumentException("No media type with alias " + alias, nameof(alias));

    /// <summary>Saves: MediaSavedNotification and a RefreshNode tree change.</summary>
    public Attempt<OperationResult?> Save(IMedia media, int userId = Constants.Security.SuperUserId)
        => Save(new[] { media }, userId);

    public Attempt<OperationResult?> Save(IEnumerable<IMedia> medias, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var items = medias.ToList();
        foreach (var media in items)
        {
            SaveAs(media, userId);
        }

        Publish(new MediaSavedNotification(items, messages));
        Publish(new MediaTreeChangeNotification(items, TreeChangeTypes.RefreshNode, messages));
        return OperationResult.Attempt.Succeed(messages);
    }

    /// <summary>Deletes the item and its descendants: MediaDeletedNotification and a Remove tree change.</summary>
    public Attempt<OperationResult?> Delete(IMedia media, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var items = Store.Descendants<IMedia>(media.Id).Append(media).ToList();
        foreach (var item in items)
        {
            Store.Remove(item.Id);
            Publish(new MediaDeletedNotification(item, messages));
        }

        Publish(new MediaTreeChangeNotification(media, TreeChangeTypes.Remove, messages));
        return OperationResult.Attempt.Succeed(messages);
    }

    /// <summary>Moves under the media recycle bin (-21); the item and its descendants become Trashed.</summary>
    public Attempt<OperationResult?> MoveToRecycleBin(IMedia media, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var originalPath = media.Path;
        media.ParentId = Constants.System.RecycleBinMedia;
        media.WriterId = userId;
        Store.Save(media);

        var moveInfo = new MoveEventInfo<IMedia>(media, originalPath, Constants.System.RecycleBinMedia);
        Publish(new MediaMovedToRecycleBinNotification(moveInfo, messages));
        Publish(new MediaTreeChangeNotification(media, TreeChangeTypes.RefreshBranch, messages));
        return OperationResult.Attempt.Succeed(messages);
    }

    /// <summary>The file's content, or Stream.Null when there is no such file.</summary>
    public Stream GetMediaFileContentStream(string filepath)
    {
        var fullPath = GetFullPath(filepath);
        return System.IO.File.Exists(fullPath) ? System.IO.File.OpenRead(fullPath) : Stream.Null;
    }

    /// <summary>Writes (or overwrites) the file, creating its folder.</summary>
    public void SetMediaFileContent(string filepath, Stream content)
    {
        var fullPath = GetFullPath(filepath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        if (content.CanSeek)
        {
            content.Seek(0, SeekOrigin.Begin);
        }

        using var file = System.IO.File.Create(fullPath);
        content.CopyTo(file);
    }

    public void DeleteMediaFile(string filepath)
    {
        var fullPath = GetFullPath(filepath);
        if (System.IO.File.Exists(fullPath))
        {
            System.IO.File.Delete(fullPath);
        }
    }

    /// <summary>The file's size in bytes, or -1 when there is no such file.</summary>
    public long GetMediaFileSize(string filepath)
    {
        var file = new FileInfo(GetFullPath(filepath));
        return file.Exists ? file.Length : -1;
    }

    /// <summary>
    ///  Maps a media path to disk like Umbraco's media file system: the folder is
    ///  IHostingEnvironment.MapPathWebRoot(GlobalSettings.UmbracoMediaPhysicalRootPath), or of
    ///  UmbracoMediaPath when that is not set (by default "~/media", i.e. &lt;web root&gt;/media), and a path may be given relative to it ("1234/a.jpg")
    ///  or as its URL ("/media/1234/a.jpg"). Paths that leave the folder are refused.
    /// </summary>
    private string GetFullPath(string filepath)
    {
        var settings = _globalSettings.CurrentValue;
        var physicalRoot = string.IsNullOrWhiteSpace(settings.UmbracoMediaPhysicalRootPath) ? settings.UmbracoMediaPath : settings.UmbracoMediaPhysicalRootPath;
        var root = Path.GetFullPath(_hostingEnvironment.MapPathWebRoot(physicalRoot));
        var url = settings.UmbracoMediaPath.TrimStart('~').TrimEnd('/');

        var path = filepath.Replace('\\', '/');
        if (path.StartsWith(url + "/", StringComparison.OrdinalIgnoreCase))
        {
            path = path.Substring(url.Length);
        }

        var fullPath = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
        if (!fullPath.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new UnauthorizedAccessException($"Path {filepath} is outside the media folder {root}");
        }

        return fullPath;
    }
}
