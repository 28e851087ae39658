/*
 * Runs a recurring check, every 60 seconds after a 60-second startup delay, that asks the queue
 * service to process one item per tick. Each tick runs only when the site is at RuntimeLevel.Run,
 * the server role is not Subscriber or Unknown, and the "uSync:Complete:Queue:BackgroundCheck"
 * setting is not false. The service call runs inside an auto-completing core scope. If the item is
 * not yet due but is scheduled inside the next period, the timer is shortened so it fires just
 * after that time. A later successful item puts the period back to 60 seconds. Exceptions from a
 * tick are logged as warnings and not rethrown.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using System;
using System.Data;
using System.Threading.Tasks;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Sync;
using Umbraco.Cms.Infrastructure.HostedServices;

using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core.Queue;

internal class QueueBackgroundHostedService : RecurringHostedServiceBase
{
    private readonly IRuntimeState _runtimeState;
    private readonly IServerRoleAccessor _serverRoleAccessor;
    private readonly IConfiguration _configuration;
    private readonly ILogger<QueueBackgroundHostedService> _logger;
    private readonly ISyncQueueBackgroundService _backgroundService;
    private readonly ICoreScopeProvider _scopeProvider;
    
    /// <summary>
    /// Holds the period last handed to ChangePeriod, so the success path can tell whether the timer
    /// was shortened and needs resetting.
    /// </summary>
    private TimeSpan _currentPeriod = taskPeriod;

    /// <summary>
    /// Gives the base class the 60-second period and the 60-second delay before the first run.
    /// </summary>
    public QueueBackgroundHostedService(
        ILogger<QueueBackgroundHostedService> logger,
        IRuntimeState runtimeState,
        IServerRoleAccessor serverRoleAccessor,
        IConfiguration configuration,
        ISyncQueueBackgroundService backgroundService,
        ICoreScopeProvider scopeProvider) 
        : base(logger, taskPeriod, taskDelay)
    {
        _logger = logger;
        _runtimeState = runtimeState;
        _serverRoleAccessor = serverRoleAccessor;
        _configuration = configuration;

        _backgroundService = backgroundService;
        _scopeProvider = scopeProvider;
    }

    public override async Task PerformExecuteAsync(object? state)
    {
        try
        {
            if (RunsOnThisServer()
                && BackgroundCheckOn())
            {
                // With autoComplete set, the scope completes when it is disposed, with no explicit
                // Complete call.
                using (_scopeProvider.CreateCoreScope(autoComplete: true))
                {
                    _logger.LogTrace("Performing queue background check");
                    var result = await _backgroundService.ProcessQueueItem();
                    if (result.Success)
                    {
                        _logger.LogTrace("Processed : {result} in background", result.Result.Message);

                        // The reset happens only when the period was changed, so ChangePeriod is
                        // not called on every normal tick.
                        if (_currentPeriod != taskPeriod)
                        {
                            // we've probably been adjusting the timing (and we just finished another item) 
                            // so reset the timing and run again when we are ready.
                            SetPeriod(taskPeriod);
                        }
                    }
                    else // nothing to do generally means we just hit an item that wasn't ready for processing yet.
                    {
                        // Example: an item due in 20 seconds gives timeUntilScheduled of 20s,
                        // which is under 60s, so the next tick comes in 21s. An item due in 5
                        // minutes leaves the period unchanged and logs nothing.
                        if (result.Result?.ScheduledDate > DateTime.Now)
                        {
                            var timeUntilScheduled = result.Result.ScheduledDate.Subtract(DateTime.Now);
                            if (timeUntilScheduled < taskPeriod)
                            {
                                _currentPeriod = timeUntilScheduled;
                                SetPeriod(_currentPeriod, addBuffer: true);
                            }
                        }
                        else
                        {
                            // Failures that are not future-scheduled items, including items dated
                            // in the past, are logged as warnings.
                            _logger.LogWarning("Failed to process : {result}", result.Result.Message);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error checking queue in background");
        }
    }

    /// <summary>
    ///  adjust the period for: the scheduler or the service.
    /// </summary>
    private void SetPeriod(TimeSpan period, bool addBuffer = false)
    {
        // The optional one-second buffer makes the shortened tick land after the scheduled time
        // rather than just before it. For example, 20s becomes 21s.
        _currentPeriod = period + (addBuffer ? TimeSpan.FromSeconds(1) : TimeSpan.Zero);

        _logger.LogDebug("Setting period to {time} seconds", _currentPeriod.TotalSeconds);
        ChangePeriod(_currentPeriod);
    }

    /// <summary>
    ///  returns true if the sync background processor should run
    /// </summary>
    private bool RunsOnThisServer()
    {
        if (_runtimeState.Level != RuntimeLevel.Run) return false;

        // Any other role, such as Single or SchedulingPublisher, processes the queue.
        var serverRole = _serverRoleAccessor.CurrentServerRole;
        return serverRole switch
        {
            ServerRole.Subscriber => false,
            ServerRole.Unknown => false,
            _ => true // everything else can run 
        };
    }

    /// <summary>
    ///  check the background processor is on for this site.
    /// </summary>
    private bool BackgroundCheckOn()
        => _configuration.GetValue<bool>("uSync:Complete:Queue:BackgroundCheck", true);

    /// <summary>
    /// These are static so the constructor's base call can use them. _currentPeriod starts from
    /// taskPeriod, and the success path compares against it.
    /// </summary>
    private static TimeSpan taskPeriod = TimeSpan.FromSeconds(60);
    private static TimeSpan taskDelay = TimeSpan.FromSeconds(60);
}
