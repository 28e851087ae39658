using System;
using System.Collections.Generic;

using uSync.BackOffice;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Services;

using Umbraco.Cms.Core;

namespace uSync.Expansions.Core.Restore.Services;

/// <summary>
///  Base interface for restore point services
/// </summary>
public interface ISyncRestorePointService : ISyncService<RestorePoint>
{
    /// <summary>
    /// create the correct folder for a restore point
    /// </summary>
    string CreateRestoreFolder(Guid key);

    /// <summary>
    /// queue a create restore point to run in the background.
    /// </summary>
    Attempt<Guid> QueueCreate(Guid id, string name, string? source, bool includeMedia, string user);

    /// <summary>
    ///  queue a restore to run in the background.
    /// </summary>
    Attempt<Guid> QueueRestore(Guid id, bool createRestorePoint, string user);

    /// <summary>
    ///  create an archive of the restore point (once it has been processed.)
    /// </summary>
    void CreateArchive(Guid key);

    /// <summary>
    ///  clean the restore file up (when a switch away from the restore page is made)
    /// </summary>
    void CleanRestoreTemp(Guid key);
    
    /// <summary>
    ///  queue an instance report to run in the background.
    /// </summary>
    Attempt<Guid> QueueReport(Guid id, string user);

    /// <summary>
    ///  delete a restore point from the disk and database.
    /// </summary>
    void DeleteByKey(Guid key);

    /// <summary>
    ///  sync the table with the disk: add rows for restore zips that have none, remove rows whose zip is gone.
    /// </summary>
    (int added, int removed) Scan();

    /// <summary>
    ///  Retrieve the restore point -> stored server side as a zip file.
    /// </summary>
    void RetrieveArchive(Guid key);

    /// <summary>
    ///  get the location of the restore folder on disk
    /// </summary>
    string? GetRestoreFolder(Guid key);

    /// <summary>
    ///  get the location of the archive zip file
    /// </summary>
    string GetRestoreArchive(Guid key);

    /// <summary>
    ///  check if a restore point has any files on disk 
    /// </summary>
    bool HasFiles(Guid key);

    /// <summary>
    ///  check if a restore point has a archive (zip file)
    /// </summary>
    bool HasZip(Guid key);

    /// <summary>
    ///  get a list of the actions associated with a report restore point
    /// </summary>
    IEnumerable<uSyncAction> GetReportActions(Guid id);
}
