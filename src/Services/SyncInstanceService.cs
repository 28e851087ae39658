/*
 * Describes the running site instance from the hosting environment and data-protection settings.
 * It gives a short stamp built from the application discriminator and machine name, a display
 * name, and the main site URL.
 */
using Microsoft.AspNetCore.DataProtection.Infrastructure;

using Umbraco.Cms.Core.Hosting;

namespace uSync.Expansions.Core.Services;

internal sealed class SyncInstanceService : ISyncInstanceService
{
    private IHostingEnvironment _environment;
    private IApplicationDiscriminator _applicationDiscriminator;

    public SyncInstanceService(
        IHostingEnvironment environment,
        IApplicationDiscriminator applicationDiscriminator)
    {
        _environment = environment;
        _applicationDiscriminator = applicationDiscriminator;
    }

    /// <summary>
    /// The two values are joined and hashed, so the stamp is a number in string form rather than
    /// either raw value.
    /// </summary>
    public string GetInstanceStamp()
        => $"{_applicationDiscriminator.Discriminator}{Environment.MachineName}".GetHashCode().ToString();

    public string GetInstanceDisplayName()
        => $"{Environment.MachineName}/{_environment.SiteName}";

    public string GetSiteUrl()
        => _environment.ApplicationMainUrl.ToString();
}
