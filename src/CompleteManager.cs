using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core;

/// <summary>
///  Checks product licences through the licence manager.
/// </summary>
public class CompleteManager
{
    private readonly LicenceManager _licenceManager;

    public CompleteManager(LicenceManager licenceManager)
    {
        // IsValid throws if the version string does not parse, for example "abc".
        _licenceManager = licenceManager;
    }

    /// <summary>
    ///  check if a product given a version is valid.
    /// </summary>
    public bool IsValid(string alias, string version)
        => _licenceManager.IsValidAsync(alias, Version.Parse(version)).Result;
}
