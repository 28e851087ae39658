// Stand-in for the sync library's uSync.BackOffice namespace (not available here): its composer,
// which registers the sync services, binds the settings and gathers handlers, serializers,
// trackers, dependency checkers, configuration serializers, value mappers, tree nodes and add-on
// pages from the loaded assemblies with Umbraco's TypeLoader.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Serialization;
using Umbraco.Cms.Infrastructure.Serialization;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Expansions;
using uSync.BackOffice.Models;
using uSync.BackOffice.Services;
using uSync.BackOffice.SyncHandlers;
using uSync.Core;
using uSync.Core.Cache;
using uSync.Core.DataTypes;
using uSync.Core.Dependency;
using uSync.Core.Mapping;
using uSync.Core.Serialization;
using uSync.Core.Tracking;
using uSync.Core.Versions;

namespace uSync.BackOffice;

public class uSyncBackOfficeComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        // settings: general ones, and one named handler set per child of uSync:Sets.
        builder.Services.Configure<uSyncSettings>(builder.Config.GetSection(uSyncSettings.Section));
        foreach (var set in builder.Config.GetSection(uSyncHandlerSetSettings.Section).GetChildren())
        {
            builder.Services.Configure<uSyncHandlerSetSettings>(set.Key, set);
        }

        // Lazy<T> for services that take their dependencies lazily.
        if (!builder.Services.Any(x => x.ServiceType == typeof(Lazy<>)))
            builder.Services.AddTransient(typeof(Lazy<>), typeof(LazyResolve<>));

        // data types need Umbraco's configuration serializer (an Infrastructure service).
        builder.Services.TryAddSingleton<IConfigurationEditorJsonSerializer, ConfigurationEditorJsonSerializer>();

        builder.Services.AddSingleton<SyncFileService>();
        builder.Services.AddSingleton<uSyncEventService>();
        builder.Services.AddSingleton<uSyncConfigService>();
        builder.Services.AddSingleton<uSyncCapabilityChecker>();
        builder.Services.AddSingleton<SyncEntityCache>();
        builder.Services.AddSingleton<ISyncItemFactory, SyncItemFactory>();
        builder.Services.AddSingleton<SyncHandlerFactory>();
        builder.Services.AddSingleton<uSyncService>();

        builder.WithCollectionBuilder<SyncHandlerCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncHandler>()));
        builder.WithCollectionBuilder<SyncSerializerCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncSerializerBase>()));
        builder.WithCollectionBuilder<SyncTrackerCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncTrackerBase>()));
        builder.WithCollectionBuilder<SyncDependencyCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncDependencyItem>()));
        builder.WithCollectionBuilder<ConfigurationSerializerCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<IConfigurationSerializer>()));
        builder.WithCollectionBuilder<SyncValueMapperCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncMapper>()));
        builder.WithCollectionBuilder<SyncTreeNodeCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncTreeNode>()));
        builder.WithCollectionBuilder<SyncAddOnCollectionBuilder>()
            .Add(() => Concrete(builder.TypeLoader.GetTypes<ISyncAddOn>()));
    }

    private static IEnumerable<Type> Concrete(IEnumerable<Type> types)
        => types.Where(x => x.IsClass && !x.IsAbstract && !x.ContainsGenericParameters);
}
