/*
 * Reports a domain as a dependency together with the language its ISO code names, when that
 * language exists.
 */
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class DomainChecker : ISyncDependencyChecker<IDomain>
{
    private ILocalizationService _localizationService;

    public DomainChecker(ILocalizationService localizationService)
    {
        _localizationService = localizationService;
    }

    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Unknown;

    /// <summary>
    /// A null domain gives an empty sequence. Otherwise the domain entry always comes first,
    /// followed by its language when one is found.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(IDomain item, DependencyFlags flags)
    {
        if (item == null) return Enumerable.Empty<uSyncDependency>();

        uSyncDependency.FireUpdate(item.DomainName);

        var dependencies = new List<uSyncDependency>();

        // The UDI is built by hand from the domain key using the domain entity type.
        dependencies.Add(new uSyncDependency
        {
            Name = item.DomainName,
            Order = DependencyOrders.Domain,
            Udi = new GuidUdi("domain", item.Key),
            Flags = DependencyFlags.None,
            Level = 0
        });

        // AddNotNull leaves the language out when GetLanguageDependency finds no language for the
        // ISO code.
        dependencies.AddNotNull(GetLanguageDependency(item));

        return dependencies;
    }

    private uSyncDependency GetLanguageDependency(IDomain item)
    {
        // The lookup is by the domain's ISO code. If no language is installed for it, the result
        // is null and nothing is added.
        var language = _localizationService.GetLanguageByIsoCode(item.LanguageIsoCode);
        if (language is null) return null;

        return new uSyncDependency
        {
            Name = language.CultureName,
            Order = DependencyOrders.Languages,
            Udi = language.GetUdi(),
            Flags = DependencyFlags.None,
            Level = 0
        };
    }
}
