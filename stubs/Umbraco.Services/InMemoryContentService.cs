// Stand-in for Umbraco 13's ContentService (its document repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): documents and blueprints held as real
// Umbraco.Cms.Core Content objects in the shared in-memory store.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Persistence.Querying;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Services.Changes;

namespace Stubs.Services;

public partial class InMemoryContentService : InMemoryServiceBase
{
    public InMemoryContentService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    private readonly System.Collections.Concurrent.ConcurrentDictionary<int, ContentScheduleCollection> _schedules = new();

    private List<IContent> Documents(Func<IContent, bool>? where = null)
        => Store.All<IContent>(x => !x.Blueprint && (where == null || where(x)));

    public IContent? GetById(int id) => Store.Get<IContent>(id) is { Blueprint: false } content ? content : null;

    public IContent? GetById(Guid key) => Store.Get<IContent>(key) is { Blueprint: false } content ? content : null;

    public IEnumerable<IContent> GetByIds(IEnumerable<int> ids) => Documents(x => ids.Contains(x.Id));

    public IEnumerable<IContent> GetByIds(IEnumerable<Guid> ids) => Documents(x => ids.Contains(x.Key));

    public IEnumerable<IContent> GetRootContent() => Documents(x => x.ParentId == Constants.System.Root);

    public IContent? GetParent(int id) => GetById(id) is { } content ? GetParent(content) : null;

    public IContent? GetParent(IContent? content) => content == null || content.ParentId <= 0 ? null : GetById(content.ParentId);

    public bool HasChildren(int id) => CountChildren(id) > 0;

    public int CountChildren(int parentId, string? documentTypeAlias = null)
        => Documents(x => x.ParentId == parentId && (documentTypeAlias == null || x.ContentType.Alias == documentTypeAlias)).Count;

    public int CountDescendants(int parentId, string? documentTypeAlias = null)
        => Store.Descendants<IContent>(parentId).Count(x => !x.Blueprint && (documentTypeAlias == null || x.ContentType.Alias == documentTypeAlias));

    public IEnumerable<IContent> GetPagedChildren(int id, long pageIndex, int pageSize, out long totalRecords, IQuery<IContent>? filter = null, Ordering? ordering = null)
        => Page(Documents(x => x.ParentId == id), pageIndex, pageSize, out totalRecords, filter);

    public IEnumerable<IContent> GetPagedDescendants(int id, long pageIndex, int pageSize, out long totalRecords, IQuery<IContent>? filter = null, Ordering? ordering = null)
        => Page(Store.Descendants<IContent>(id).Where(x => !x.Blueprint).OrderBy(x => x.Level).ThenBy(x => x.SortOrder), pageIndex, pageSize, out totalRecords, filter);

    public IContent Create(string name, Guid parentId, string documentTypeAlias, int userId = Constants.Security.SuperUserId)
        => Create(name, GetById(parentId)?.Id ?? throw new ArgumentException("No content with key " + parentId, nameof(parentId)), documentTypeAlias, userId);

    public IContent Create(string name, int parentId, string documentTypeAlias, int userId = Constants.Security.SuperUserId)
        => Create(name, parentId, GetContentType(documentTypeAlias), userId);

    public IContent Create(string name, int parentId, IContentType contentType, int userId = Constants.Security.SuperUserId)
        => new Content(name, parentId, contentType, userId);

    public IContent Create(string name, IContent? parent, string documentTypeAlias, int userId = Constants.Security.SuperUserId)
        => parent == null
            ? throw new ArgumentNullException(nameof(parent))
            : new Content(name, parent, GetContentType(documentTypeAlias), userId);

    private IContentType GetContentType(string alias)
        => Store.Find<IContentType>(x => x.Alias == alias) ?? throw new ArgumentException("No content type with alias " + alias, nameof(alias));

    /// <summary>Saves (without publishing): ContentSavedNotification and a RefreshNode tree change.</summary>
    public OperationResult Save(IContent content, int? userId = null, ContentScheduleCollection? contentSchedule = null)
    {
        var result = Save(new[] { content }, userId ?? Constants.Security.SuperUserId);
        if (contentSchedule != null)
        {
            _schedules[content.Id] = contentSchedule;
        }
        return result;
    }

    /// <summary>The schedule last saved with the item (empty when none was).</summary>
    public ContentScheduleCollection GetContentScheduleByContentId(int contentId)
        => _schedules.TryGetValue(contentId, out var schedule) ? schedule : new ContentScheduleCollection();

    public OperationResult Save(IEnumerable<IContent> contents, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var items = contents.ToList();
        foreach (var content in items)
        {
            SaveAs(content, userId);
        }

        Publish(new ContentSavedNotification(items, messages));
        Publish(new ContentTreeChangeNotification(items, TreeChangeTypes.RefreshNode, messages));
        return OperationResult.Succeed(messages);
    }

    Attempt<OperationResult?> IContentServiceBase<IContent>.Save(IEnumerable<IContent> contents, int userId)
        => Attempt.Succeed<OperationResult?>(Save(contents, userId));

    /// <summary>Deletes the item and its descendants: ContentDeletedNotification and a Remove tree change.</summary>
    public OperationResult Delete(IContent content, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var items = Store.Descendants<IContent>(content.Id).Append(content).ToList();
        foreach (var item in items)
        {
            Store.Remove(item.Id);
            Publish(new ContentDeletedNotification(item, messages));
        }

        Publish(new ContentTreeChangeNotification(content, TreeChangeTypes.Remove, messages));
        return OperationResult.Succeed(messages);
    }

    /// <summary>Moves under the recycle bin (-20); the item and its descendants become Trashed.</summary>
    public OperationResult MoveToRecycleBin(IContent content, int userId = Constants.Security.SuperUserId)
    {
        var messages = new EventMessages();
        var originalPath = content.Path;
        content.ParentId = Constants.System.RecycleBinContent;
        content.WriterId = userId;
        Store.Save(content);

        var moveInfo = new MoveEventInfo<IContent>(content, originalPath, Constants.System.RecycleBinContent);
        Publish(new ContentMovedToRecycleBinNotification(moveInfo, messages));
        Publish(new ContentTreeChangeNotification(content, TreeChangeTypes.RefreshBranch, messages));
        return OperationResult.Succeed(messages);
    }

    public IContent? GetBlueprintById(int id) => Store.Get<IContent>(id) is { Blueprint: true } content ? content : null;

    public IContent? GetBlueprintById(Guid id) => Store.Get<IContent>(id) is { Blueprint: true } content ? content : null;

    public void SaveBlueprint(IContent content, int userId = Constants.Security.SuperUserId)
    {
        content.Blueprint = true;
        SaveAs(content, userId);
        Publish(new ContentSavedBlueprintNotification(content, new EventMessages()));
    }

    public void DeleteBlueprint(IContent content, int userId = Constants.Security.SuperUserId)
    {
        Store.Remove(content.Id);
        Publish(new ContentDeletedBlueprintNotification(content, new EventMessages()));
    }
}
