// Stand-in for the database behind Umbraco 13's Core services (their repositories live in
// Umbraco.Cms.Infrastructure, not served on NuGet): one in-memory store of real Umbraco.Cms.Core
// model objects, shared by the in-memory services in this folder.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;

namespace Stubs.Services;

/// <summary>
///  Holds every saved item by id. Ids come from one counter (from 1000), keys are kept when set,
///  tree items get Path ("-1,…,id"), Level and SortOrder from their parent. Items are stored and
///  handed out as deep clones, like Umbraco's repository caches do, so a caller's copy only
///  changes the store when it is saved.
/// </summary>
public sealed class InMemoryUmbracoStore
{
    private readonly object _lock = new();
    private readonly Dictionary<int, IEntity> _items = new();
    private int _nextId = 1000;

    public T? Get<T>(int id) where T : class, IEntity
    {
        lock (_lock)
        {
            return _items.TryGetValue(id, out var item) && item is T t ? Clone(t) : null;
        }
    }

    public T? Get<T>(Guid key) where T : class, IEntity
        => Find<T>(x => x.Key == key);

    public T? Find<T>(Func<T, bool> where) where T : class, IEntity
        => All(where).FirstOrDefault();

    public List<T> All<T>(Func<T, bool>? where = null) where T : class, IEntity
    {
        lock (_lock)
        {
            return _items.Values.OfType<T>()
                .Where(x => where == null || where(x))
                .OrderBy(x => x is ITreeEntity tree ? tree.Level : 0)
                .ThenBy(x => x is ITreeEntity tree ? tree.SortOrder : 0)
                .ThenBy(x => x.Id)
                .Select(Clone)
                .ToList();
        }
    }

    /// <summary>
    ///  Items whose path runs through the given id (children, grandchildren, …), deepest first.
    /// </summary>
    public List<T> Descendants<T>(int id) where T : class, IEntity
        => All<T>(x => x.Id != id && PathOf(x) is string path && ("," + path + ",").Contains("," + id + ","))
            .OrderByDescending(x => PathOf(x)!.Split(',').Length)
            .ToList();

    public List<T> Children<T>(int parentId) where T : class, IEntity
        => All<T>(x => x.Id != parentId && ParentOf(x) == parentId);

    /// <summary>
    ///  Stores the item: new items get an id, a key if they have none, and dates; tree items get
    ///  their path, level and sort order, and their stored descendants follow a move.
    /// </summary>
    public void Save(IEntity item)
    {
        lock (_lock)
        {
            var now = DateTime.Now;
            var isNew = !item.HasIdentity || !_items.ContainsKey(item.Id);
            if (!item.HasIdentity)
            {
                item.Id = _nextId++;
            }
            if (item.Key == Guid.Empty)
            {
                item.Key = Guid.NewGuid();
            }
            if (isNew && item.CreateDate == default)
            {
                item.CreateDate = now;
            }
            item.UpdateDate = now;

            if (isNew && item is ITreeEntity tree && tree.SortOrder == 0)
            {
                var siblings = _items.Values.Where(x => x.Id != item.Id && ParentOf(x) == tree.ParentId).OfType<ITreeEntity>().ToList();
                tree.SortOrder = siblings.Count == 0 ? 0 : siblings.Max(x => x.SortOrder) + 1;
            }

            Place(item);
            (item as IRememberBeingDirty)?.ResetDirtyProperties(true);
            _items[item.Id] = Clone(item);
            PlaceChildren(item.Id);
        }
    }

    public void Remove(int id)
    {
        lock (_lock)
        {
            _items.Remove(id);
        }
    }

    /// <summary>The parent id of a tree item (a template's parent is its master), or null.</summary>
    public static int? ParentOf(IEntity item) => item switch
    {
        ITreeEntity tree => tree.ParentId,
        Template template => template.MasterTemplateId?.Value is int master && master > 0 ? master : Constants.System.Root,
        _ => null,
    };

    public static string? PathOf(IEntity item) => item switch
    {
        ITreeEntity tree => tree.Path,
        ITemplate template => template.Path,
        _ => null,
    };

    private void Place(IEntity item)
    {
        if (ParentOf(item) is not int parentId)
        {
            return;
        }

        string path;
        var level = 1;
        var trashed = false;
        if (parentId == Constants.System.RecycleBinContent || parentId == Constants.System.RecycleBinMedia)
        {
            path = $"{Constants.System.Root},{parentId},{item.Id}";
            trashed = true;
        }
        else if (parentId > 0 && _items.TryGetValue(parentId, out var parent) && PathOf(parent) is string parentPath)
        {
            path = parentPath + "," + item.Id;
            level = (parent as ITreeEntity)?.Level + 1 ?? parentPath.Split(',').Length;
            trashed = (parent as ContentBase)?.Trashed ?? false;
        }
        else
        {
            path = $"{Constants.System.Root},{item.Id}";
        }

        switch (item)
        {
            case ITreeEntity tree:
                tree.Path = path;
                tree.Level = level;
                if (item is ContentBase content)
                {
                    content.Trashed = trashed;
                }
                break;
            case ITemplate template:
                template.Path = path;
                break;
        }
    }

    private void PlaceChildren(int parentId)
    {
        foreach (var child in _items.Values.Where(x => x.Id != parentId && ParentOf(x) == parentId).ToList())
        {
            Place(child);
            PlaceChildren(child.Id);
        }
    }

    private static T Clone<T>(T item) where T : IEntity
    {
        var clone = (T)item.DeepClone();
        if (item is IFile file && clone is IFile fileClone)
        {
            // a file's clone drops its content (Umbraco reloads it from disk); here it is only in memory
            fileClone.Content = file.Content;
            (fileClone as IRememberBeingDirty)?.ResetDirtyProperties(false);
        }

        return clone;
    }
}
