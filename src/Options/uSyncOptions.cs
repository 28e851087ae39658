namespace uSync.Expansions.Core.Options;

/// <summary>
///  Constants for the uSyncOptions table - this table holds basic Id, Key, Value entries, that can be used for simple
///  system storage
/// </summary>
public static class uSyncOptions
{
    /// <summary>
    /// Name of the uSyncOptions table.
    /// </summary>
    public const string TableName = "uSyncOptions";
}
