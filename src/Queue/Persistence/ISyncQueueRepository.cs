/*
 * Extends the generic repository with queue operations on QueuedItem: clearing, deleting by
 * reference key, and dequeuing or peeking the next item or one chosen by id or key, with a force
 * flag. It can also enqueue items and list them all, up to a limit, or by page.
 */
using Umbraco.Cms.Core.Models;

using uSync.Expansions.Core.Persistance;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Persistence.Models;

namespace uSync.Expansions.Core.Queue.Persistence;

public interface ISyncQueueRepository
    : ISyncReposistory<QueuedItemDto, QueuedItem>
{
    void Clear();

    void Delete(Guid referenceKey);

    QueuedItem Dequeue();
    QueuedItem Dequeue(int id);
    QueuedItem Dequeue(Guid key, bool force);

    QueuedItem Peek();
    QueuedItem Peek(Guid key, bool force);


    QueuedItem Enqueue(QueuedItem item);

    IEnumerable<QueuedItem> List();

    IEnumerable<QueuedItem> List(int limit);

    PagedResult<QueuedItem> List(int page, int pageSize);
}
