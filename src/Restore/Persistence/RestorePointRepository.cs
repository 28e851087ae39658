/*
 * Database access for restore points, built on the shared repository base, which is given the
 * table name. This class adds a lookup by Guid key and the field-by-field copy between
 * RestorePoint and its row type.
 */
using NPoco;

using System;
using System.Linq;

using Umbraco.Extensions;

using uSync.Expansions.Core.Persistance;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Persistence.Models;

using static Umbraco.Cms.Core.Constants;

namespace uSync.Expansions.Core.Restore.Persistence;

internal class RestorePointRepository : SyncReposistoryBase<RestorePointDto, RestorePoint>, IRestorePointRepository
{
    public RestorePointRepository(
        Umbraco.Cms.Infrastructure.Scoping.IScopeAccessor scopeAccessor,
        Microsoft.Extensions.Logging.ILogger<SyncReposistoryBase<RestorePointDto, RestorePoint>> logger)
        : base(scopeAccessor, logger, Restore.Persistence.Models.RestorePointDto.RestoreTableName)
    { }

    /// <summary>
    /// Filters the base query on the restoreKey column and takes the first match. When no row
    /// matches, it returns null instead of throwing.
    /// </summary>
    public RestorePoint? GetByKey(Guid key)
    {
        var sql = GetBaseQuery(false)
            .Where<RestorePointDto>(x => x.Key == key);

        var dto = Database.FirstOrDefault<RestorePointDto>(sql);
        if (dto == null) return null;
        return ConvertToModel(dto);
    }

    /// <summary>
    /// Copies all eight fields, Id included. A new field has to be added here, in ConvertToModel
    /// and in RestorePointDto.
    /// </summary>
    protected override RestorePointDto ConvertToDTO(RestorePoint model) => new()
    {
        Id = model.Id,
        Key = model.Key,
        MachineId = model.MachineId,
        MachineName = model.MachineName,
        Name = model.Name,
        Action = model.Action,
        User = model.User,
        Created = model.Created,
    };

    protected override RestorePoint ConvertToModel(RestorePointDto dto) => new()
    {
        Id = dto.Id,
        Key = dto.Key,
        MachineId = dto.MachineId,
        MachineName = dto.MachineName,
        Name = dto.Name,
        Action = dto.Action,
        User = dto.User,
        Created = dto.Created,
    };

}
