// Stand-in for the sync library's uSync.Core.Versions namespace (not available here): what the
// running Umbraco version can do.
using Umbraco.Cms.Core.Configuration;

namespace uSync.Core.Versions;

public class uSyncCapabilityChecker
{
    private readonly IUmbracoVersion _version;

    public uSyncCapabilityChecker(IUmbracoVersion version)
    {
        _version = version;
    }

    /// <summary>
    ///  Runtime modes (Production, Development, BackofficeDevelopment) exist from Umbraco 10.1.
    /// </summary>
    public bool HasRuntimeMode => _version.Version >= new Version(10, 1);
}
