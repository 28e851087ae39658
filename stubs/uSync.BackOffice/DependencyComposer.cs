// Stand-in for the sync library's registration of its dependency lookup (not available here):
// handlers are given an item factory that also carries the lookup their GetDependencies uses.
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;

namespace uSync.BackOffice;

[ComposeAfter(typeof(uSyncBackOfficeComposer))]
public class uSyncDependencyComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        builder.Services.AddSingleton<SyncDependencyLookup>();
        builder.Services.AddUnique<ISyncItemFactory, SyncDependencyItemFactory>();
    }
}
