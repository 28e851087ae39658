// Stand-in for Umbraco 13's DomainService (its domain repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): hostnames held as real Umbraco.Cms.Core
// UmbracoDomain objects in the shared in-memory store.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Services;

namespace Stubs.Services;

public class InMemoryDomainService : InMemoryServiceBase, IDomainService
{
    public InMemoryDomainService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    public bool Exists(string domainName) => GetByName(domainName) != null;

    public IDomain? GetByName(string name)
        => Store.Find<IDomain>(x => string.Equals(x.DomainName, name, StringComparison.OrdinalIgnoreCase));

    public IDomain? GetById(int id) => Store.Get<IDomain>(id);

    public IEnumerable<IDomain> GetAll(bool includeWildcards)
        => Store.All<IDomain>(x => includeWildcards || !x.IsWildcard).OrderBy(x => x.SortOrder);

    /// <summary>The domains set on the content item, in their sort order.</summary>
    public IEnumerable<IDomain> GetAssignedDomains(int contentId, bool includeWildcards)
        => GetAll(includeWildcards).Where(x => x.RootContentId == contentId);

    /// <summary>Saves: DomainSavedNotification; the language id and iso code are filled from each other.</summary>
    public Attempt<OperationResult?> Save(IDomain domainEntity)
    {
        if (domainEntity is UmbracoDomain domain)
        {
            if (domain.LanguageId is int languageId)
            {
                domain.LanguageIsoCode = Store.Get<ILanguage>(languageId)?.IsoCode ?? domain.LanguageIsoCode;
            }
            else if (domain.LanguageIsoCode != null)
            {
                domain.LanguageId = Store.Find<ILanguage>(x => string.Equals(x.IsoCode, domain.LanguageIsoCode, StringComparison.OrdinalIgnoreCase))?.Id;
            }
        }

        var messages = new EventMessages();
        Store.Save(domainEntity);
        Publish(new DomainSavedNotification(domainEntity, messages));
        return OperationResult.Attempt.Succeed(messages);
    }

    /// <summary>Deletes: DomainDeletedNotification.</summary>
    public Attempt<OperationResult?> Delete(IDomain domain)
    {
        var messages = new EventMessages();
        Store.Remove(domain.Id);
        Publish(new DomainDeletedNotification(domain, messages));
        return OperationResult.Attempt.Succeed(messages);
    }
}
