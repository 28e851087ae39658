/*
 * Registers the sync queue feature with the Umbraco builder. It adds the repositories and
 * services, the processors found by type scanning, a handler for queued items, a migration plan, a
 * hosted service and back-office assets. It also maps a SignalR hub through the Umbraco pipeline:
 * AdduSyncQueue registers SyncQueueHubRoutes and the options configurer, the configurer adds
 * SyncQueueHubFilter when UmbracoPipelineOptions are built, and the filter's Endpoints callback
 * resolves the routes and maps them while endpoints are built.
 */
using System.Collections.Generic;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Manifest;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Routing;
using Umbraco.Cms.Web.Common.ApplicationBuilder;

using uSync.Expansions.Core.Migrations;
using uSync.Expansions.Core.Queue;
using uSync.Expansions.Core.Queue.Hubs;
using uSync.Expansions.Core.Queue.Notifications;
using uSync.Expansions.Core.Queue.Persistence;
using uSync.Expansions.Core.Queue.Persistence.Migrations;
using uSync.Expansions.Core.Queue.Processors;
using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core;

internal static class QueueBuilderExtensions
{

    /// <summary>
    /// Pipeline filter named "SyncQueueHub" whose only job is to add the hub endpoints during
    /// Umbraco's endpoint stage.
    /// </summary>
    private class SyncQueueHubFilter : UmbracoPipelineFilter
    {
        public SyncQueueHubFilter() : base("SyncQueueHub")
        {
            Endpoints = app =>
            {
                app.UseEndpoints(e =>
                {
                    // Resolved from the root provider when endpoints are built, so it relies on
                    // the singleton registration made in AdduSyncQueue.
                    var route = app.ApplicationServices.GetRequiredService<SyncQueueHubRoutes>();
                    if (route == null) return;

                    var conventionBuilder = route.CreateEndpointRoutes(e);
                    if (conventionBuilder == null) return;

                    // Every endpoint returned by CreateEndpointRoutes requires the
                    // "SectionAccessContent" authorization policy, so callers need that policy to
                    // reach the hub.
                    conventionBuilder
                        .RequireAuthorization("SectionAccessContent");
                });
            };
        }
    }

    /// <summary>
    /// Options configurer that plugs SyncQueueHubFilter into the Umbraco pipeline when the pipeline
    /// options are resolved.
    /// </summary>
    private class SyncQueueHubConfigureOptions : IConfigureOptions<UmbracoPipelineOptions>
    {
        public void Configure(UmbracoPipelineOptions options)
        {
            options.AddFilter(new SyncQueueHubFilter());
        }
    }


    /// <summary>
    /// Wires the whole queue feature and returns the same builder so calls can be chained.
    /// </summary>
    public static IUmbracoBuilder AdduSyncQueue(this IUmbracoBuilder builder)
    {
        // Each repository and service is a singleton, so one instance is shared for the lifetime
        // of the container.
        builder.Services.AddSingleton<ISyncQueueRepository, uSyncQueueRepository>();
        builder.Services.AddSingleton<ISyncQueueService, uSyncQueueService>();

        builder.Services.AddSingleton<ISyncLogEntryRepository, uSyncLogEntryRepository>();
        builder.Services.AddSingleton<ISyncLogEntryService, uSyncLogEntryService>();

        // The delegate runs when the collection is built: every ISyncQueueProcessor type the
        // TypeLoader finds becomes a member of the processor collection.
        builder.WithCollectionBuilder<SyncQueueProcessorCollectionBuilder>()
                .Add(() => builder.TypeLoader.GetTypes<ISyncQueueProcessor>());

        builder.Services.AddSingleton<ISyncLogHistoryService, uSyncLogEntryHistoryService>();

        // Singleton shared by the ItemQueuedNotification handler and the hosted service registered
        // below.
        builder.Services.AddSingleton<ISyncQueueBackgroundService, uSyncQueueBackgroundService>();

        // background service for the queue.
        builder.AddNotificationAsyncHandler<ItemQueuedNotification, ItemQueuedNotificationHandler>();

        // migration to set up the queue
        builder.uSyncMigrations().Append<QueueMigrationPlan>();

        // hook the background service into the hosted services of application
        // so we jump into life when the app is ready.
        builder.Services.AddHostedService<QueueBackgroundHostedService>();

        // routes for the messaging hub. That will tell us what's going on 
        // with the queue processing (so dashboard can be very up to date with whats going on)
        builder.Services.AddSingleton<SyncQueueHubRoutes>();
        // Registers the configurer instead of adding the filter directly, so the filter exists
        // only once UmbracoPipelineOptions are configured.
        builder.Services.ConfigureOptions<SyncQueueHubConfigureOptions>();

        // notification to send updates about whats been going through the queue
        builder.AddNotificationAsyncHandler<SyncLogEntrySavedNotification, QueueJobSavedNotificationHandler>();

        // tell uSync that we have assets to load!
        builder.ManifestFilters().Append<SyncQueueAssetsManifestFilter>();

        // Returns the builder unchanged for chaining.
        return builder;
    }


    /// <summary>
    /// Adds a "uSyncQueue" manifest so the back office loads the queue dashboard scripts and
    /// stylesheet from the plugin folder.
    /// </summary>
    internal class SyncQueueAssetsManifestFilter : IManifestFilter
    {
        public void Filter(List<PackageManifest> manifests)
        {
            // Every path is joined to uSyncExpansions.Queue.PluginFolder, and the version comes
            // from uSyncExpansions.LiveVersion.
            manifests.Add(new PackageManifest()
            {
                PackageName = "uSyncQueue",
                BundleOptions = BundleOptions.Independent,
                Version = uSyncExpansions.LiveVersion,
                Scripts =
                [
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "queue.service.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "queue.hub.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "backoffice/uSyncQueue/dashboard.controller.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "dashboards/default.dashboard.controller.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "dashboards/settings.dashboard.controller.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "components/progress.component.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "components/jobs.table.component.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "components/jobs.table.view.component.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "components/results.component.js"),
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "dialogs/job.dialog.controller.js")
                ],
                Stylesheets = [
                    WebPath.Combine(uSyncExpansions.Queue.PluginFolder, "queue.css")
                ]
            });
        }
    }
}
