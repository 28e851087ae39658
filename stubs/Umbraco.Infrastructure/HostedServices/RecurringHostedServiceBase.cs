// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.HostedServices.RecurringHostedServiceBase (Infrastructure is not
// served on NuGet): runs PerformExecuteAsync first after a delay, then every period, one run at a time.
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Umbraco.Cms.Infrastructure.HostedServices;

public abstract class RecurringHostedServiceBase : IHostedService, IDisposable
{
    private readonly ILogger? _logger;
    private readonly TimeSpan _delay;
    private readonly object _timerLock = new();
    private TimeSpan _period;
    private Timer? _timer;
    private bool _stopped;

    protected RecurringHostedServiceBase(ILogger? logger, TimeSpan period, TimeSpan delay)
    {
        _logger = logger;
        _period = period;
        _delay = delay;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        lock (_timerLock)
        {
            _stopped = false;
            // The timer must not carry the starter's async-local state (such as an ambient scope) into the runs.
            using (ExecutionContext.IsFlowSuppressed() ? null : (IDisposable)ExecutionContext.SuppressFlow())
            {
                _timer = new Timer(OnTimer, null, _delay, Timeout.InfiniteTimeSpan);
            }
        }

        return Task.CompletedTask;
    }

    public virtual Task StopAsync(CancellationToken cancellationToken)
    {
        lock (_timerLock)
        {
            _stopped = true;
            _timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        return Task.CompletedTask;
    }

    /// <summary>One run of the service's work.</summary>
    public abstract Task PerformExecuteAsync(object? state);

    /// <summary>Sets the wait before the next run (and the runs after it); Timeout.InfiniteTimeSpan stops further runs.</summary>
    protected void ChangePeriod(TimeSpan newPeriod)
        => _period = newPeriod < TimeSpan.Zero && newPeriod != Timeout.InfiniteTimeSpan ? TimeSpan.Zero : newPeriod;

    private async void OnTimer(object? state)
    {
        try
        {
            await PerformExecuteAsync(state);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Unhandled exception in recurring hosted service {Service}.", GetType().Name);
        }
        finally
        {
            // The next run is scheduled only now, so runs never overlap; the period in force now is used.
            lock (_timerLock)
            {
                if (!_stopped)
                {
                    _timer?.Change(_period, Timeout.InfiniteTimeSpan);
                }
            }
        }
    }

    public void Dispose()
    {
        lock (_timerLock)
        {
            _stopped = true;
            _timer?.Dispose();
            _timer = null;
        }

        GC.SuppressFinalize(this);
    }
}
