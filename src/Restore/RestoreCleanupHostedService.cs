/*
 * Deletes old restore points on a timer, but only on servers that are running and are not
 * subscribers. Each pass reads the current options, sorts all points newest first, always keeps
 * the first KeepLast and deletes the rest unless KeepForDays is set and the point is still young
 * enough. Any exception in a pass is logged as a warning and does not leave the method.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Sync;
using Umbraco.Cms.Infrastructure.HostedServices;

using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.Services;

namespace uSync.Expansions.Core.Restore;

/// <summary>
///  Restore point cleanup.
/// </summary>
internal class RestoreCleanupHostedService : RecurringHostedServiceBase
{
    /// <summary>
    /// Passed to the base class as the repeat period and as the wait before the first run.
    /// </summary>
    private static TimeSpan _period = TimeSpan.FromHours(12);
    private static TimeSpan _delay = TimeSpan.FromMinutes(4);

    private readonly IRuntimeState _runtimeState;
    private readonly IServerRoleAccessor _serverRoleAccessor;
    private readonly ISyncRestorePointService _syncRestorePointService;
    private readonly ILogger<RestoreCleanupHostedService> _logger;

    private RestorePointOptions _restorePointOptions;

    public RestoreCleanupHostedService(
        ILogger<RestoreCleanupHostedService> logger,
        IRuntimeState runtimeState,
        IServerRoleAccessor serverRoleAccessor,
        ISyncRestorePointService syncRestorePointService,
        IOptionsMonitor<RestorePointOptions> optionsMonitor)
        : base(logger, _period, _delay)
    {
        _runtimeState = runtimeState;
        _serverRoleAccessor = serverRoleAccessor;
        _logger = logger;
        _syncRestorePointService = syncRestorePointService;

        _restorePointOptions = optionsMonitor.CurrentValue;

        // Replaces the cached options whenever configuration changes, so the next pass uses new
        // CleanUp, KeepLast and KeepForDays values without a restart.
        optionsMonitor.OnChange(o => _restorePointOptions = o);
    }

    public override Task PerformExecuteAsync(object? state)
    {
        if (!_restorePointOptions.CleanUp
            || !RunsOnThisServer())
        {
            return Task.CompletedTask;
        }

        _logger.LogDebug("Running Restore point cleanup");

        try
        {
            var items = _syncRestorePointService.GetAll().OrderByDescending(x => x.Created).ToList();

            // With KeepLast at 5 and five or fewer points stored, nothing can qualify for removal,
            // so the pass ends here.
            if (items.Count <= _restorePointOptions.KeepLast)
                return Task.CompletedTask;

            foreach (var item in items.Skip(_restorePointOptions.KeepLast))
            {
                // Days counts whole days and drops the remainder: with KeepForDays at 30, a point
                // 30 days and 23 hours old gives 30 and is kept, while one 31 days old is deleted.
                // KeepForDays at 0 turns the age check off, so every point past KeepLast is
                // removed.
                if (_restorePointOptions.KeepForDays != 0
                    && (DateTime.Now - item.Created).Days <= _restorePointOptions.KeepForDays)
                {
                    continue;
                }
                _logger.LogInformation("Removing old restore point {name} {key}", item.Name ?? "(No name)", item.Key);
                _syncRestorePointService.DeleteByKey(item.Key);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error trying to clean up restore points");
        }
        return Task.CompletedTask;
    }

    private bool RunsOnThisServer()
    {
        // Only a site at the Run level qualifies, and servers whose role is subscriber or unknown
        // skip the cleanup.
        if (_runtimeState.Level != RuntimeLevel.Run)
            return false;

        return _serverRoleAccessor.CurrentServerRole switch
        {
            ServerRole.Unknown => false,
            ServerRole.Subscriber => false,
            _ => true
        };
    }
}
