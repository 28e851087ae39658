namespace uSync.Expansions.Core.Services;

/// <summary>
///  event raised for a pack operation
/// </summary>
public delegate void uSyncPackEvent(uSyncPackEventArgs e);
