using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core;

/// <summary>
///  Options that can be passed into a file export (used if the zip is done by the server).
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackFileOptions
{
    /// <summary>
    ///  List of folders to include in a zip creation
    /// </summary>
    public List<string>? Folders { get; set; }


    /// <summary>
    ///  list of folders to exclude from a zip creation
    /// </summary>
    public List<string>? Exclusions { get; set; }


    /// <summary>
    ///  a root path to use instead of the web root.
    /// </summary>
    public string? RootFolder { get; set; }


    /// <summary>
    ///  replacements to make in any file, such as umbraco version.
    /// </summary>
    public List<string>? Replacements { get; set; }
}
