using System;

using uSync.Expansions.Core.Persistance;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Persistence.Models;

namespace uSync.Expansions.Core.Restore.Persistence;

/// <summary>
///  Repository for accessing restore point data in the database.
/// </summary>
public interface IRestorePointRepository : ISyncReposistory<RestorePointDto, RestorePoint>
{
    /// <summary>
    ///  get a restore point by its key (GUID)
    /// </summary>
    RestorePoint? GetByKey(Guid key);
}
