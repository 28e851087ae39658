using Microsoft.AspNetCore.SignalR;

namespace uSync.Expansions.Core.Queue.Hubs;

/// <summary>
///  Signalr hub for the queue processing
/// </summary>
public class SyncQueueHub : Hub
{
}
