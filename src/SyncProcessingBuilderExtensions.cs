/*
 * Registers sync processing: strategies found by type scanning, singleton storage and processing
 * services, and one handler class for four processing notifications.
 */
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.DependencyInjection;

using uSync.Expansions.Core.Processing.Notifications;
using uSync.Expansions.Core.Processing.Services;
using uSync.Expansions.Core.Processing.Strategy;

namespace uSync.Expansions.Core;

internal static class SyncProcessingBuilderExtensions
{
    public static IUmbracoBuilder AddSyncProcessing(this IUmbracoBuilder builder)
    {

        // When the collection is built, every ISyncProcessingStrategy type the TypeLoader finds is
        // added to it.
        builder.WithCollectionBuilder<SyncProcessingStrategyCollectionBuilder>()
            .Add(() => builder.TypeLoader.GetTypes<ISyncProcessingStrategy>());

        builder.Services.AddSingleton<ISyncProcessingStorageService, SyncProcessingStorageService>();
        builder.Services.AddSingleton<ISyncProcessingService, SyncProcessingService>();

        // The same handler type receives the starting, step completed, completed and error
        // notifications.
        builder.AddNotificationAsyncHandler<SyncProcessingStepStartingNotification, SyncProcessingNotificationHandler>();
        builder.AddNotificationAsyncHandler<SyncProcessingStepCompletedNotification, SyncProcessingNotificationHandler>();
        builder.AddNotificationAsyncHandler<SyncProcessingCompletedNotification, SyncProcessingNotificationHandler>();
        builder.AddNotificationAsyncHandler<SyncProcessingErrorNotification, SyncProcessingNotificationHandler>();

        return builder;
    }

}
