using Umbraco.Cms.Core.Manifest;

namespace uSync.Expansions.Core
{
    /// <summary>
    /// Referencing this empty type, e.g. typeof(uSyncExpansionsCore), loads the assembly.
    /// </summary>
    public class uSyncExpansionsCore
    {
        // just here to make sure assembly can actually get loaded.
        // (from a nuget install)
    }
}
