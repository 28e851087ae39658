using Microsoft.Extensions.DependencyInjection;

namespace uSync.Expansions.Core;

/// <summary>
/// fixes to umbracoBuilder
/// </summary>
public static class UmbracoBuilderExtensions
{
    /// <summary>
    ///  if a service is registed return true. 
    /// </summary>
    public static bool IsRegistered(this IServiceCollection services, Type service)
        => services.FirstOrDefault(x => x.ServiceType == service) != null;
}
