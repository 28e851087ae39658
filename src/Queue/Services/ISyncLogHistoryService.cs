using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using uSync.BackOffice;

using Umbraco.Extensions;

namespace uSync.Expansions.Core.Queue.Services;

/// <summary>
/// manage the import/export associated with the sync queue
/// </summary>
public interface ISyncLogHistoryService
{
    /// <summary>
    /// Save a uSync log to the file system.
    /// </summary>
    void SaveToHistory(Guid requestId, string filename, string content);

    /// <summary>
    /// remove any queued actions. (history saved elsewhere)
    /// </summary>
    void ClearQueuedActions(Guid requestId);

    /// <summary>
    /// delete all the history associated with a request
    /// </summary>
    void DeleteHistory(Guid requestId);

    /// <summary>
    /// return every request id with history on disk
    /// </summary>
    IEnumerable<Guid> GetAll();

    /// <summary>
    /// Save the current log (temporary)
    /// </summary>
    void SaveQueuedActions(Guid requestId, IList<uSyncAction> actions);

    /// <summary>
    /// get any actions for a request.
    /// </summary>
    IList<uSyncAction> GetQueuedActions(Guid requestId);
}
