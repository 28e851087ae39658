namespace uSync.Expansions.Core.Options;

/// <summary>
///  Manges usync options that are stored in the uSyncOptions table.
/// </summary>
public interface IuSyncOptionsService
{
    /// <summary>
    ///  Get an option by its key.
    /// </summary>
    Task<uSyncOptionValue> GetAsync(string key);

    /// <summary>
    ///  Save an option to the store.
    /// </summary>
    Task<uSyncOptionValue> SaveAsync(uSyncOptionValue model);

    /// <summary>
    ///  Delete an option by its key.
    /// </summary>
    Task Delete(string key);

    /// <summary>
    ///  Helper method to just get the string value of an option, without the type information.
    /// </summary>
    Task<string> GetValueAsync(string key);

    /// <summary>
    ///  Helper method to just save a string value into the options table without the type information.
    /// </summary>
    Task SetValueAsync(string key, string value);
}
