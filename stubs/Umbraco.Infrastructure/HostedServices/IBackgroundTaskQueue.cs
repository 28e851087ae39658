// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.HostedServices.IBackgroundTaskQueue (Infrastructure is not served on
// NuGet): work to be run in the background by the queued hosted service.
namespace Umbraco.Cms.Infrastructure.HostedServices;

public interface IBackgroundTaskQueue
{
    /// <summary>Adds work; it gets the host's stopping token.</summary>
    void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem);

    /// <summary>Waits for the next piece of work.</summary>
    Task<Func<CancellationToken, Task>?> DequeueAsync(CancellationToken cancellationToken);
}
