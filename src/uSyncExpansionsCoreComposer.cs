using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;

using uSync.BackOffice;

namespace uSync.Expansions.Core;


/// <summary>
///  change the order for uSync.Core etc...
/// </summary>
[ComposeBefore(typeof(uSyncBackOfficeComposer))]
public class uSyncExpansionsCoreEarlyComposer : IComposer
{
    /// <summary>
    /// Compose into builder
    /// </summary>
    /// <param name="builder"></param>
    public void Compose(IUmbracoBuilder builder) 
        => builder.AdduSyncCompleteCoreEarly();
}

/// <summary>
///  add the main uSync expansion parts 
///  
///  queues, restore points and multi processing.
/// </summary>
/// <remarks>
///  This comes after uSync.BackOffice, so its able to correctly 
///  load all the correct components and parts of uSync.  while we do 
///  have replacements for some of the classes, this runs at a point after 
///  they have already all be created.
/// </remarks>
[ComposeAfter(typeof(uSyncBackOfficeComposer))]
public class uSyncExpansionsCoreComposer : IComposer
{
    /// <summary>
    /// Compose into builder
    /// </summary>
    /// <param name="builder"></param>
    public void Compose(IUmbracoBuilder builder) 
        => builder.AdduSyncCompleteCore();

}
