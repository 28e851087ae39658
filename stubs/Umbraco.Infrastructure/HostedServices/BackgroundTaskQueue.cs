// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.HostedServices.BackgroundTaskQueue (Infrastructure is not served on
// NuGet): an unbounded first-in first-out channel of work items.
using System.Threading.Channels;

namespace Umbraco.Cms.Infrastructure.HostedServices;

public class BackgroundTaskQueue : IBackgroundTaskQueue
{
    private readonly Channel<Func<CancellationToken, Task>> _channel =
        Channel.CreateUnbounded<Func<CancellationToken, Task>>(new UnboundedChannelOptions { SingleReader = true });

    public void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem)
    {
        ArgumentNullException.ThrowIfNull(workItem);
        _channel.Writer.TryWrite(workItem);
    }

    public async Task<Func<CancellationToken, Task>?> DequeueAsync(CancellationToken cancellationToken)
        => await _channel.Reader.ReadAsync(cancellationToken);
}
