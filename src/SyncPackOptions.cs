/*
 * Holds the choices for building a sync pack: the kinds of files and content to include, cultures,
 * orphan removal, rollback and restore points. The folder lists start from the uSyncExpansions
 * conventions and are left out of JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackOptions
{
    public string? PrimaryType { get; set; }

    public bool RemoveOrphans { get; set; }

    public bool IncludeFiles { get; set; }

    public bool IncludeFileHash { get; set; }

    public bool IncludeContent { get; set; }

    public bool IncludeSystemFileHash { get; set; }

    public bool IncludeSystemFiles { get; set; }

    public bool IncludeMediaFiles { get; set; }

    public IList<string> Cultures { get; set; } = new List<string>();

    public IDictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();

    public IList<string>? OrphanTypes { get; set; }
    public bool EnableRollback { get; set; } = false;

    public bool CreateRestorePoint { get; set; } = false;

    public bool SkipReport { get; set; } = false;

    /// <summary>
    /// Each instance gets its own copied list, so editing Folders does not change the known folders
    /// in the conventions.
    /// </summary>
    [JsonIgnore]
    public IList<string> Folders { get; set; } = [.. uSyncExpansions.Conventions.KnownFolders];
    [JsonIgnore]
    public IList<string> SystemFolders { get; set; } = uSyncExpansions.Conventions.KnownSystemFolders.ToList();
    [JsonIgnore]
    public IList<string> SystemExclusions { get; set; } = uSyncExpansions.Conventions.KnownExclusions.ToList();
    [JsonIgnore]
    public IList<string>? FileReplacements { get; set; }

    /// <summary>
    /// True when any of the four file or hash flags is set; IncludeContent and IncludeMediaFiles do
    /// not count.
    /// </summary>
    public bool IncludeAnyFiles()
        => IncludeFileHash | IncludeFiles | IncludeSystemFileHash | IncludeSystemFiles;
}
