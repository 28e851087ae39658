namespace uSync.Expansions.Core.Services;

/// <summary>
/// Interface to get information about the current Umbraco instance
/// </summary>
public interface ISyncInstanceService
{
    /// <summary>
    /// get a unique identifier to hold 'this' instance
    /// </summary>
    string GetInstanceStamp();

    /// <summary>
    ///  Get the nice name of this instance
    /// </summary>
    string GetInstanceDisplayName();

    /// <summary>
    ///  Get a url for this instance
    /// </summary>
    string GetSiteUrl();
}
