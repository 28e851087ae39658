// Stand-in for the sync library's uSync.BackOffice.Syncronization namespace (not available here):
// the progress callback delegate.
namespace uSync.BackOffice.Syncronization;

/// <summary>
///  Progress: a message, how far along (count) and out of how many (total).
/// </summary>
public delegate void SyncUpdateCallback(string message, int count, int total);
