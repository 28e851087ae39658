/*
 * Registers the package's services, notification handlers, item-manager collection and manifest
 * filter with the Umbraco builder. AdduSyncCompleteCoreEarly adds only the instance service and an
 * early migration handler. AdduSyncCompleteCore adds the full set, treating a LicenceManager
 * registration as proof that it has already run. The full set also post-configures the "Default"
 * handler set so that some handlers stay disabled, and appends a manifest filter that adds the
 * back-office scripts and stylesheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Manifest;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Routing;

using uSync.BackOffice.Configuration;
using uSync.Core.Sync;
using uSync.Expansions.Core.Cache;
using uSync.Expansions.Core.ItemManagers;
using uSync.Expansions.Core.Licencing;
using uSync.Expansions.Core.Migrations;
using uSync.Expansions.Core.Notifications;
using uSync.Expansions.Core.Options;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Services;
using uSync.Expansions.Core.Uploads;

namespace uSync.Expansions.Core;
public static class uSyncExpansionsBuilderExtensions
{
    /// <summary>
    ///  Add the very early bits we need for the migrations to work (otherwise NPoco doesn't see the types until the core is completely configured).
    /// </summary>
    public static IUmbracoBuilder AdduSyncCompleteCoreEarly(this IUmbracoBuilder builder)
    {
        builder.Services.AddSingleton<ISyncInstanceService, SyncInstanceService>();
        builder.AddNotificationHandler<UmbracoApplicationStartingNotification, uSyncExpansionsEarlyMigrationHandler>();

        return builder;
    }

    public static IUmbracoBuilder AdduSyncCompleteCore(this IUmbracoBuilder builder)
    {
        // LicenceManager is registered by AddLicenceManager further down. Once one call has passed
        // that point, any later call returns here, so nothing below is registered a second time.
        if (builder.Services.IsRegistered(typeof(LicenceManager))) return builder; // we do not need to do this twice... all ways will be called anyways.

        // database settings. 
        builder.AdduSyncOptionsTable();

        // migrations plugin
        builder.uSyncMigrations()
            .Append<ExpansionsMigrationPlan>();

        // licence manager. 
        builder.AddLicenceManager();

        // item managers, these handle additional 'dynamic' uSync bits.
        builder.WithCollectionBuilder<SyncItemManagerCollectionBuilder>()
            .Add(() => builder.TypeLoader.GetTypes<ISyncItemManager>(true));

        // cache service 
        builder.Services.AddSingleton<SyncXmlCache>();
        // Both cache types are singletons, so every consumer shares one cache for the life of the
        // application.
        builder.Services.AddSingleton<SyncCacheService>();

        // Notification hook to add export cache.
        builder.AddNotificationHandler<UmbracoApplicationStartingNotification, uSyncCacheServiceAppStartingHandler>();
        // The same handler class is registered for starting, for content-, media-, member- and
        // data-type saves and deletes, and for tree changes. One instance type therefore reacts to
        // all of these events.
        builder.AddNotificationHandler<ContentTypeSavedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<ContentTypeDeletedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<MediaTypeSavedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<MediaTypeDeletedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<MemberTypeSavedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<MemberTypeDeletedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<DataTypeSavedNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<DataTypeDeletedNotification, uSyncCacheServiceAppStartingHandler>();
        // Only the stopping notification goes through the async registration. For this event the
        // handler is invoked through its async notification interface.
        builder.AddNotificationAsyncHandler<UmbracoApplicationStoppingNotification, uSyncCacheServiceAppStartingHandler>();

        builder.AddNotificationHandler<ContentTreeChangeNotification, uSyncCacheServiceAppStartingHandler>();
        builder.AddNotificationHandler<MediaTreeChangeNotification, uSyncCacheServiceAppStartingHandler>();

        builder.Services.AddSingleton<SyncMediaFileService>();

        // these services replace (or add to) the core ones
        builder.Services.AddSingleton<SyncExpansionsService>();
        builder.Services.AddSingleton<SyncHandlerService>();

        builder.Services.AddSingleton<SyncPackFileService>();

        // add manipulators
        builder.Services.AddSingleton<SyncItemService>();

        // Additional services
        builder.Services.AddSingleton<SyncPackService>();
        builder.Services.AddSingleton<SyncDependencyService>();

        // Notification Handers 
        builder.AddNotificationHandler<ServerVariablesParsingNotification, uSyncExpansionsServerVariableHandler>();

        // Register additional UDI types 
        UdiParser.RegisterUdiType("domain", UdiType.GuidUdi);

        // handler options (always add the extra handlers).
        builder.Services.PostConfigure<uSyncHandlerSetSettings>("Default", options =>
            {
                // ToList makes a copy, so adding the People handlers below never changes the
                // shared DisabledFromDefaultHandlers array.
                var disabled = DisabledFromDefaultHandlers.ToList();

                // GetValue falls back to false when the key is absent, so the People handlers are
                // disabled unless the setting is explicitly true.
                if (!builder.Config.GetValue(uSyncExpansions.Settings.EnablePeopleEdition, false))
                {
                    // disable People handlers. 
                    disabled = [.. disabled.Concat(PeopleEditionHandlers).Distinct()];
                }

                // Appends to whatever the set already disables, and Distinct drops repeats. If
                // configuration already lists MemberHandler, the result still holds it only once.
                // PostConfigure runs after ordinary configuration for the "Default" name, so these
                // entries are added on top of settings, and configuration alone cannot remove
                // them.
                options.DisabledHandlers = options.DisabledHandlers.Concat(disabled)
                    .Distinct()
                    .ToArray();
            });

        // add our Apps to the UmbracoApplicationStartingNotification - to add manifest filter if OOB package.
        builder.AddNotificationHandler<UmbracoApplicationStartingNotification, uSyncExpansionsCoreMigrationHandler>();

        // static assets. 
        builder.AddStaticCompleteCoreAssets();

        // The queue, processing and restore-point registrations live in their own extension
        // methods. They run only on a first call, because of the guard at the top.
        builder.AdduSyncQueue();

        builder.AddSyncProcessing();

        builder.AddRestorePoints();

        // Registered as transient, unlike the singletons above, so each resolve gets a new
        // manipulator.
        builder.Services.AddTransient<Configuration.uSyncConfigurationManipulator>();

        return builder;
    }

    // handlers we have only turned off because they know how to work with already present content.
    // without the licence we do not want them to run. 
    private static string[] DisabledFromDefaultHandlers = new[]
    {
        uSyncExpansions.Handlers.PublishedContentHandler,
        uSyncExpansions.Handlers.MediaFileHandler
    };

    // 'People' handlers will be off if PeopleEdition turned off.
    private static string[] PeopleEditionHandlers = new[]
    {
        uSyncExpansions.Handlers.MemberHandler,
        uSyncExpansions.Handlers.MemberGroupHandler,
        uSyncExpansions.Handlers.UserHandler,
        uSyncExpansions.Handlers.UserGroupHandler,
        uSyncExpansions.Handlers.PublicAccessHandler
    };

    private static IUmbracoBuilder AddStaticCompleteCoreAssets(this IUmbracoBuilder builder)
    {
        // Without this check a repeat call would append the filter twice, and the manifest, with
        // every script in it, would be added twice.
        if (builder.ManifestFilters().Has<uSyncCompleteCoreAssetsManifestFilter>()) return builder;

        builder.ManifestFilters().Append<uSyncCompleteCoreAssetsManifestFilter>();
        return builder;
    }

    /// <summary>
    /// Umbraco passes the list of discovered manifests to Filter. Adding an entry here makes the
    /// back office load these files as though a package manifest had listed them.
    /// </summary>
    internal class uSyncCompleteCoreAssetsManifestFilter : IManifestFilter
    {
        public void Filter(List<PackageManifest> manifests)
        {
            // Each script path is PluginFolder joined with a relative file, such as
            // "/App_Plugins/uSyncExpansions/" with "resources/item.manager.js". Version takes the
            // four-part LiveVersion, not the fixed Version constant.
            manifests.Add(new PackageManifest
            {
                PackageName = uSyncExpansions.Name,
                BundleOptions = BundleOptions.Independent,
                Version = uSyncExpansions.LiveVersion,
                Scripts = new string[]
                {
                    WebPath.Combine(uSyncExpansions.PluginFolder, "expansion.service.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "licence.controller.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "resources/dependency.manager.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "resources/item.manager.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "resources/setting.manager.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "components/licence.component.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "components/error.component.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "components/errordialog.controller.js"),
                    WebPath.Combine(uSyncExpansions.PluginFolder, "components/rootswarning.component.js")
                },
                Stylesheets = new[] {
                    WebPath.Combine(uSyncExpansions.PluginFolder, "usync.expansions.css")
                }
            });
        }
    }
}
