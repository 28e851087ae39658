/*
 * Back-office health check over the audit log that reports two statuses and offers a cleanup
 * action for each. The first finds history keys that no log entry references through ReferenceKey.
 * The second finds log entries older than 30 days. Each warning carries a HealthCheckAction whose
 * alias ExecuteAction routes back to the matching clean method. The logs action also carries its
 * day count as a parameter, which CleanLogs reads back. The clean methods recompute their set at
 * the time they run rather than reuse the earlier check result.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Umbraco.Cms.Core.HealthChecks;
using Umbraco.Cms.Core.Services;

using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core.Queue;

/// <summary>
/// The Guid identifies this check. The actions below pass it back through Id so the action is sent
/// to this class.
/// </summary>
[HealthCheck(
    "11BABDA7-B0B5-4627-95D0-F8769659472B",
    "uSync Audit Log",
    Description = "uSync Audit log checks",
    Group = "uSync"
    )]
internal class SyncLogHealthCheck : HealthCheck
{
    private readonly ISyncLogEntryService _syncLogEntryService;
    private readonly ISyncLogHistoryService _syncLogHistoryService;

    public SyncLogHealthCheck(
        ISyncLogEntryService syncLogEntryService, ISyncLogHistoryService syncLogHistoryService)
    {
        _syncLogEntryService = syncLogEntryService;
        _syncLogHistoryService = syncLogHistoryService;
    }

    /// <summary>
    /// Only "clean_history" and "clean_logs" are handled; any other alias throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override HealthCheckStatus ExecuteAction(HealthCheckAction action)
        => action.Alias switch
        {
            "clean_history" => CleanHistory(action),
            "clean_logs" => CleanLogs(action),
            _ => throw new ArgumentOutOfRangeException("action", "unknown action")
        };

    public override async Task<IEnumerable<HealthCheckStatus>> GetStatus()
    {
        // The two checks run one after the other, and the statuses come back in this order:
        // history first, then logs.
        return
        [
            await CheckHistory(),
            await CheckLogs(30)
        ];
    }

    private async Task<HealthCheckStatus> CheckHistory()
    {
        var historyKeys = _syncLogHistoryService.GetAll();
        var entries = _syncLogEntryService.GetAll();

        // A key is orphaned when no entry has it as ReferenceKey. For example, keys A, B and C
        // with entries referencing A and C give [B]. Each key scans the whole entry list.
        var localHistory = historyKeys
            .Where(x => entries.FirstOrDefault(y => y.ReferenceKey == x) == null).ToList();

        if (localHistory.Count > 0)
            return new HealthCheckStatus($"Found {localHistory.Count} orphaned history folders")
            {
                ResultType = StatusResultType.Warning,
                Actions =
                [
                    new HealthCheckAction("clean_history", Id)
                        {
                            Name = "Remove orphaned history",
                            Description = "Remove any history folders that don't have corresponding audit entries"
                        }
                ]
            };

        return await Task.FromResult(new HealthCheckStatus("No missing history folders")
        {
            ResultType = StatusResultType.Success,
            Actions = [],
        });

    }

    /// <summary>
    /// Repeats the orphan search from CheckHistory rather than trusting what the check saw earlier.
    /// </summary>
    private HealthCheckStatus CleanHistory(HealthCheckAction action)
    {
        var historyKeys = _syncLogHistoryService.GetAll();
        var entries = _syncLogEntryService.GetAll();

        var localHistory = historyKeys
            .Where(x => entries.FirstOrDefault(y => y.ReferenceKey == x) == null).ToList();

        if (localHistory.Count > 0)
        {
            // Deletes one history key per call. The count reported is the number found, so none
            // found gives "Removed 0".
            foreach (var key in localHistory)
            {
                _syncLogHistoryService.DeleteHistory(key);
            }
        }

        return new HealthCheckStatus($"Removed {localHistory.Count} orphaned history folders")
        {
            ResultType = StatusResultType.Success,
            Actions = [],
        };
    }

    private async Task<HealthCheckStatus> CheckLogs(int daysToClean)
    {
        // What counts as older than daysToClean is decided by GetOldEntries. The list is
        // materialised so it is counted only once.
        var oldEntries = _syncLogEntryService.GetOldEntries(daysToClean).ToList();

        if (oldEntries.Count > 0)
            return new HealthCheckStatus($"There are {oldEntries.Count} entries over {daysToClean} old in the logs")
            {
                ResultType = StatusResultType.Warning,
                Actions =
                [
                    new HealthCheckAction("clean_logs", Id)
                    {
                        // The day count travels in ActionParameters under "daysToClean", which is
                        // the key CleanLogs looks up when the action comes back.
                        Name = $"Clean logs of entries past {daysToClean}",
                        ActionParameters = new Dictionary<string, object> { { "daysToClean", daysToClean } },
                        Description = $"Remove any log entries that are older than {daysToClean} from the audit logs"
                    }
                ]
            };

        return await Task.FromResult(new HealthCheckStatus($"All actions are less than {daysToClean} days old")
        {
            ResultType = StatusResultType.Success
        });
    }

    private HealthCheckStatus CleanLogs(HealthCheckAction action)
    {
        // Converting through ToString and int.TryParse accepts the value whether it arrives as a
        // number or as text. A missing or non-numeric value falls through to the error status.
        if (action.ActionParameters.TryGetValue("daysToClean", out var value)
            && int.TryParse(value?.ToString(), out var daysToClean))
        {
            // The ids are collected first and then deleted in one call. The count reported is how
            // many were found.
            var oldIds = _syncLogEntryService.GetOldEntries(daysToClean).Select(x => x.Id).ToArray();
            _syncLogEntryService.Delete(oldIds);

            return new HealthCheckStatus($"Removed {oldIds.Length} old entries")
            {
                ResultType = StatusResultType.Success,
                Actions = [],
            };
        }
        return new HealthCheckStatus("Unable to find how many days to remove")
        {
            ResultType = StatusResultType.Error,
            Actions = [],
        };

    }
}
