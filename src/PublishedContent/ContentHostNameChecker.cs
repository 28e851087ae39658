using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using uSync.Core.Dependency;
using uSync.Expansions.Core.Extensions;

namespace uSync.Expansions.Core.PublishedContent;

/// <summary>
/// Domain Service dependency checker (except with this checker we cannot add hostnames)
/// </summary>
public class ContentHostNameChecker : ISyncDependencyChecker<IContent>, ISyncDependencyItem
{
    /// <summary>
    /// for getting domain info
    /// </summary>
    private readonly IDomainService domainService;

    /// <summary>
    /// constructor 
    /// </summary>
    public ContentHostNameChecker(IDomainService domainService)
    {
        this.domainService = domainService;
    }

    /// <summary>
    ///  We use this to indicate we are a stand alone item.
    /// </summary>
    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Unknown;

    /// <summary>
    /// Get any dependencies from the content item.
    /// </summary>
    /// <param name="item">the item to look for the dependencies</param>
    /// <param name="flags">depency flags to use when processing</param>
    public IEnumerable<uSyncDependency> GetDependencies(IContent item,
        DependencyFlags flags)
    {

        // Domains count as config, so they are returned only when the flags ask for config.
        if (flags.Contains(DependencyFlags.IncludeConfig))
        {
            // The second argument also takes wildcard domains into account.
            var domains = domainService.GetAssignedDomains(item.Id, true);
            if (domains != null && domains.Any())
            {
                var list = new List<uSyncDependency>();
                foreach (var domain in domains)
                {
                    // Each domain becomes a dependency at level 0 with the domain order, carrying
                    // the caller's flags.
                    list.Add(new uSyncDependency()
                    {
                        Name = domain.DomainName,
                        Order = DependencyOrders.Domain,
                        Udi = Udi.Create(uSyncExpansions.EntityTypes.Domains, domain.Key),
                        Flags = flags,
                        Level = 0
                    });
                }

                return list;
            }
        }

        // Also returned when config is not requested or the item has no domains.
        return Enumerable.Empty<uSyncDependency>();
    }


}
