/*
 * Registers restore points. It binds RestorePointOptions, configures a named handler set for
 * restore backups, and fills in defaults when configuration leaves its lists empty. It then
 * appends a migration plan, a cleanup hosted service, a file system rooted at the configured
 * restore folder, the repository, the service and a manifest filter. AddRestoreFileSystem is
 * public, so other code can supply its own IFileSystem. Because it registers RestoreFileManager
 * with AddUnique, a later call replaces the file system set here.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.IO;
using Umbraco.Cms.Core.Manifest;
using Umbraco.Cms.Core.Routing;
using Umbraco.Extensions;

using uSync.BackOffice.Configuration;
using uSync.Expansions.Core.Migrations;
using uSync.Expansions.Core.Restore;
using uSync.Expansions.Core.Restore.Config;
using uSync.Expansions.Core.Restore.IO;
using uSync.Expansions.Core.Restore.Persistence;
using uSync.Expansions.Core.Restore.Persistence.Migrations;
using uSync.Expansions.Core.Restore.Services;

namespace uSync.Expansions.Core;

internal static class RestoreBuilderExtensions
{
    internal static IUmbracoBuilder AddRestorePoints(this IUmbracoBuilder builder)
    {
        // RestorePointOptions are read from the RestoreSettings section; RestoreFolder from these
        // options later roots the file system.
        builder.Services.AddOptions<RestorePointOptions>()
            .Bind(builder.Config.GetSection(uSyncRestorePoints.Configuration.RestoreSettings));

        // Named options: only lookups by uSyncRestorePoints.HandlerSet get these settings, not the
        // default handler set.
        builder.Services.Configure<uSyncHandlerSetSettings>(uSyncRestorePoints.HandlerSet,
            builder.Config.GetSection(uSyncRestorePoints.Configuration.HandlerSettings));

        // PostConfigure runs after every Configure for this name, so these defaults see the final
        // bound configuration and only fill gaps.
        builder.Services.PostConfigure<uSyncHandlerSetSettings>(uSyncRestorePoints.HandlerSet, options =>
        {
            // All four defaults hang on DisabledHandlers being empty. If config lists even one
            // disabled handler, for example ["X"], then flat structure, guid names and file hash
            // are not forced either.
            if (options.DisabledHandlers.Length == 0)
            {
                // backups are always flat files
                options.DisabledHandlers = ["PublishedContentHandler"];

                // Backups use a flat folder layout and guid file names.
                options.HandlerDefaults.UseFlatStructure = true;

                // backups don't really matter what the names are.
                options.HandlerDefaults.GuidNames = true;

                // backups could include hash for checksums?
                options.HandlerDefaults.Settings["IncludeFileHash"] = "true";
            }

            // Checked separately from DisabledHandlers: the TemplateHandler entry is added only
            // when configuration lists no handlers at all.
            if (options.Handlers.Count == 0)
            {
                // template handler include the actual content by default (slower)
                // but this is a backup, so its the best way to go
                options.Handlers.Add("TemplateHandler", new HandlerSettings
                {
                    Group = "files",
                    Settings = new Dictionary<string, string>
                    {
                        { "IncludeContent", "true" }
                    }
                });
            }
        });

        // Appended to the uSync migrations so the restore point tables are set up by the
        // RestorePointPlan.
        builder.uSyncMigrations().Append<RestorePointPlan>();

        // setup for cleaning up backups
        builder.Services.AddHostedService<RestoreCleanupHostedService>();

        // The factory runs when RestoreFileManager is created. It maps RestoreFolder to a physical
        // path under the content root and to an absolute URL, and roots a PhysicalFileSystem at
        // both.
        builder.AddRestoreFileSystem((factory) =>
        {
            var options = factory.GetRequiredService<IOptions<RestorePointOptions>>().Value;
            var hosting = factory.GetRequiredService<IHostingEnvironment>();
            var rootPath = hosting.MapPathContentRoot(options.RestoreFolder);
            var rootUrl = hosting.ToAbsolute(options.RestoreFolder);
            return new PhysicalFileSystem(
                factory.GetRequiredService<IIOHelper>(),
                hosting,
                factory.GetRequiredService<Microsoft.Extensions.Logging.ILogger<PhysicalFileSystem>>(),
                rootPath,
                rootUrl);
        });

        // The repository is a singleton, but the service is transient, so each resolution gets a
        // new service instance.
        builder.Services.AddSingleton<IRestorePointRepository, RestorePointRepository>();
        builder.Services.AddTransient<ISyncRestorePointService, SyncRestorePointService>();

        // add our asset loader.
        builder.ManifestFilters().Append<RestorePointManifestFilter>();
        // Returns the builder for chaining.
        return builder;
    }

}

/// <summary>
/// Public, so code outside this assembly can swap the restore file system.
/// </summary>
public static class RestoreBuilderPublicExtensions
{
    /// <summary>
    /// Registers RestoreFileManager through AddUnique, so calling this again replaces the earlier
    /// registration with the new factory.
    /// </summary>
    public static IUmbracoBuilder AddRestoreFileSystem(this IUmbracoBuilder builder, Func<IServiceProvider, IFileSystem> fileSystemFactory)
    {
        builder.Services.AddUnique(provider =>
        {

            // GetRequiredService throws if SyncPackFileService, SyncFileService or
            // IHostingEnvironment is not registered.
            var packageFileService = provider.GetRequiredService<uSync.Expansions.Core.Physical.SyncPackFileService>();
            var fileService = provider.GetRequiredService<uSync.BackOffice.Services.SyncFileService>();
            var hosting = provider.GetRequiredService<IHostingEnvironment>();

            // The caller's factory is invoked here, once for each RestoreFileManager the container
            // creates.
            var fileSystem = fileSystemFactory(provider);
            // The four arguments are passed explicitly, and any other constructor parameters are
            // resolved from the container.
            return provider.CreateInstance<RestoreFileManager>(hosting, fileService, packageFileService, fileSystem);
        });

        return builder;
    }
}


/// <summary>
/// Adds a "uSyncRestore" manifest so the back office loads the restore dashboard, overlay,
/// components and stylesheet.
/// </summary>
internal class RestorePointManifestFilter : IManifestFilter
{
    public void Filter(List<PackageManifest> manifests)
    {
        manifests.Add(new PackageManifest()
        {
            PackageName = "uSyncRestore",
            BundleOptions = BundleOptions.Independent,
            Version = uSyncExpansions.LiveVersion,
            Scripts =
            [
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "backoffice/uSyncRestore/dashboard.controller.js"),
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "restore.service.js"),
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "overlay/process.controller.js"),
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "components/restore.table.component.js"),
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "components/progress.component.js"),
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "dialog/report.controller.js")
            ],
            Stylesheets = [
                WebPath.Combine(uSyncRestorePoints.PluginFolder, "restore.css")
            ]
        });
    }
}
