// Stand-in for Umbraco 13's hosting environment and runtime state (their implementations live in
// Umbraco.Cms.Web.Common and Umbraco.Infrastructure, not served on NuGet): paths of the site
// folder, and a runtime that is always at RuntimeLevel.Run once the host has booted.
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Exceptions;
using Umbraco.Cms.Core.Semver;
using Umbraco.Cms.Core.Services;

namespace Stubs.Host;

/// <summary>The site's paths, all under the web host's content root ("~/" is the root).</summary>
public class SiteHostingEnvironment : Umbraco.Cms.Core.Hosting.IHostingEnvironment
{
    private readonly IWebHostEnvironment _webHostEnvironment;

    public SiteHostingEnvironment(IWebHostEnvironment webHostEnvironment, IConfiguration configuration)
    {
        _webHostEnvironment = webHostEnvironment;
        SiteName = webHostEnvironment.ApplicationName;
        var mainUrl = configuration["Umbraco:CMS:WebRouting:UmbracoApplicationUrl"];
        if (!string.IsNullOrWhiteSpace(mainUrl)) ApplicationMainUrl = new Uri(mainUrl);
    }

    public string SiteName { get; }

    public string ApplicationId => SiteName;

    public string ApplicationPhysicalPath => _webHostEnvironment.ContentRootPath;

    public string LocalTempPath => MapPathContentRoot("~/umbraco/Data/TEMP");

    public string ApplicationVirtualPath => "/";

    public bool IsDebugMode => false;

    public bool IsHosted => true;

    public Uri? ApplicationMainUrl { get; private set; }

    public string MapPathWebRoot(string path)
        => Map(_webHostEnvironment.WebRootPath ?? Path.Combine(ApplicationPhysicalPath, "wwwroot"), path);

    public string MapPathContentRoot(string path)
        => Map(ApplicationPhysicalPath, path);

    public string ToAbsolute(string virtualPath)
        => virtualPath.StartsWith("~/") ? virtualPath[1..] : virtualPath;

    /// <summary>The first request's url becomes the main url, unless the settings give one.</summary>
    public void EnsureApplicationMainUrl(Uri? currentApplicationUrl)
        => ApplicationMainUrl ??= currentApplicationUrl;

    private static string Map(string root, string? path)
    {
        if (string.IsNullOrEmpty(path)) return root;
        if (Path.IsPathRooted(path) && path.StartsWith(root)) return path;
        var relative = path.TrimStart('~').TrimStart('/', '\\').Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        return Path.Combine(root, relative);
    }
}

/// <summary>Once booted, the stand-in host always runs (there is no install or upgrade state).</summary>
public class RunningRuntimeState : IRuntimeState
{
    public RuntimeLevel Level => RuntimeLevel.Run;

    public RuntimeLevelReason Reason => RuntimeLevelReason.Run;

    public Version Version => throw new NotSupportedException();
    public string VersionComment => throw new NotSupportedException();
    public SemVersion SemanticVersion => throw new NotSupportedException();
    public string? CurrentMigrationState => throw new NotSupportedException();
    public string? FinalMigrationState => throw new NotSupportedException();
    public BootFailedException? BootFailedException => null;
    public IReadOnlyDictionary<string, object> StartupState => throw new NotSupportedException();
    public void DetermineRuntimeLevel() => throw new NotSupportedException();
    public void Configure(RuntimeLevel level, RuntimeLevelReason reason, Exception? bootFailedException = null) => throw new NotSupportedException();
}
