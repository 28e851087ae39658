/*
 * Exposes languages to the sync tree. Local lookup uses the int id, while the Udi is a string Udi
 * holding the ISO code. Expanding a Udi returns one language for a specific string Udi, or all
 * languages for the root or a null Udi. Each path writes debug logs.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Sync;

namespace uSync.Expansions.Core.ItemManagers.Managers;

[SyncItemManager("language", "languages")]
public class SyncLanguageItemManager : SyncItemManagerIndexBase<int>, ISyncItemManager
{
    private readonly ILocalizationService _localizationService;
    private readonly ILogger<SyncLanguageItemManager> _logger;

    public SyncLanguageItemManager(
        ILogger<SyncLanguageItemManager> logger,
        ILocalizationService localizationService)
    {
        _localizationService = localizationService;
        _logger = logger;
    }

    protected override IEnumerable<SyncItem> GetDecendants(SyncItem item, DependencyFlags flags)
    {
        // Null-safe formatting, because the item or its Udi may be null; GetLanguages also accepts
        // a null Udi.
        _logger.LogDebug("GetDescendants: {item} {udi}", item?.Name ?? "Null", item?.Udi?.ToString() ?? "None");

        return GetLanguages(item?.Udi)
            .Select(x => new SyncItem(flags)
            {
                Name = x.CultureName,
                Udi = Udi.Create("language", x.IsoCode),
            });
    }

    private IEnumerable<ILanguage> GetLanguages(Udi udi)
    {
        if (udi != null && !udi.IsRoot)
        {
            // Example: a StringUdi with id "en-US" yields that one language, or an empty sequence
            // when no language has that code. A non-root Udi of another kind falls through to all
            // languages.
            if (udi is StringUdi stringUdi)
            {
                _logger.LogDebug("Getting single language: {id}", stringUdi.Id);
                return _localizationService.GetLanguageByIsoCode(stringUdi.Id)
                    .AsEnumerableOfOne().WhereNotNull();
            }
        }

        _logger.LogDebug("Getting all languages");
        return _localizationService.GetAllLanguages();
    }

    protected override SyncLocalItem? GetLocalEntity(int id)
    {
        var item = _localizationService.GetLanguageById(id);
        if (item is null) return null;
        // Name and Udi both use the ISO code, matching the Udi form that GetDecendants builds.
        return new SyncLocalItem(item.Id)
        {
            Name = item.IsoCode,
            Udi = Udi.Create(this.EntityType, item.IsoCode),
            EntityType = this.EntityType,
        };
    }

}
