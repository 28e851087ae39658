// Stand-in for Umbraco 13's LocalizationService (its language and dictionary repositories live
// in Umbraco.Cms.Infrastructure, not served on NuGet): languages and dictionary items held as real
// Umbraco.Cms.Core Language and DictionaryItem objects in the shared in-memory store.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;

namespace Stubs.Services;

public partial class InMemoryLocalizationService : InMemoryServiceBase
{
    public InMemoryLocalizationService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    public ILanguage? GetLanguageById(int id) => Store.Get<ILanguage>(id);

    public ILanguage? GetLanguageByIsoCode(string? isoCode)
        => Store.Find<ILanguage>(x => string.Equals(x.IsoCode, isoCode, StringComparison.OrdinalIgnoreCase));

    public int? GetLanguageIdByIsoCode(string isoCode) => GetLanguageByIsoCode(isoCode)?.Id;

    public string? GetLanguageIsoCodeById(int id) => GetLanguageById(id)?.IsoCode;

    public string GetDefaultLanguageIsoCode() => DefaultLanguage()?.IsoCode ?? string.Empty;

    public int? GetDefaultLanguageId() => DefaultLanguage()?.Id;

    private ILanguage? DefaultLanguage() => Store.Find<ILanguage>(x => x.IsDefault);

    public IEnumerable<ILanguage> GetAllLanguages() => Store.All<ILanguage>();

    /// <summary>
    ///  Saves: LanguageSavedNotification. Like Umbraco, there is one default language: saving one as
    ///  default clears the flag on the others, and the first language saved becomes the default.
    /// </summary>
    public void Save(ILanguage language, int userId = Constants.Security.SuperUserId)
    {
        if (DefaultLanguage() is not { } current || current.Id == language.Id)
        {
            language.IsDefault = true;
        }

        if (language.FallbackIsoCode != null && language.FallbackLanguageId == null)
        {
            language.FallbackLanguageId = GetLanguageIdByIsoCode(language.FallbackIsoCode);
        }

        Store.Save(language);
        if (language.IsDefault)
        {
            foreach (var other in Store.All<ILanguage>(x => x.IsDefault && x.Id != language.Id))
            {
                other.IsDefault = false;
                Store.Save(other);
            }
        }

        Publish(new LanguageSavedNotification(language, new EventMessages()));
    }

    /// <summary>Deletes: LanguageDeletedNotification; the default language cannot be deleted.</summary>
    public void Delete(ILanguage language, int userId = Constants.Security.SuperUserId)
    {
        if (GetLanguageById(language.Id) is { IsDefault: true })
        {
            throw new InvalidOperationException($"Cannot delete the default language ({language.IsoCode}).");
        }

        Store.Remove(language.Id);
        Publish(new LanguageDeletedNotification(language, new EventMessages()));
    }

    public IDictionaryItem? GetDictionaryItemById(int id) => Store.Get<IDictionaryItem>(id);

    public IDictionaryItem? GetDictionaryItemById(Guid id) => Store.Get<IDictionaryItem>(id);

    public IDictionaryItem? GetDictionaryItemByKey(string key) => Store.Find<IDictionaryItem>(x => x.ItemKey == key);

    public bool DictionaryItemExists(string key) => GetDictionaryItemByKey(key) != null;

    public IEnumerable<IDictionaryItem> GetDictionaryItemChildren(Guid parentId)
        => Store.All<IDictionaryItem>(x => x.ParentId == parentId);

    public IEnumerable<IDictionaryItem> GetRootDictionaryItems()
        => Store.All<IDictionaryItem>(x => x.ParentId == null);

    /// <summary>All items below the given one (children first, then theirs), or every item for null.</summary>
    public IEnumerable<IDictionaryItem> GetDictionaryItemDescendants(Guid? parentId)
    {
        if (parentId == null)
        {
            return Store.All<IDictionaryItem>();
        }

        var result = new List<IDictionaryItem>();
        var level = GetDictionaryItemChildren(parentId.Value).ToList();
        while (level.Count > 0)
        {
            result.AddRange(level);
            level = level.SelectMany(x => GetDictionaryItemChildren(x.Key)).ToList();
        }

        return result;
    }

    public IDictionaryItem CreateDictionaryItemWithIdentity(string key, Guid? parentId, string? defaultValue = null)
    {
        var item = new DictionaryItem(parentId, key);
        if (defaultValue != null && DefaultLanguage() is { } language)
        {
            AddOrUpdateDictionaryValue(item, language, defaultValue);
        }

        Save(item);
        return item;
    }

    /// <summary>Sets the item's translation for the language (not saved).</summary>
    public void AddOrUpdateDictionaryValue(IDictionaryItem item, ILanguage? language, string value)
    {
        if (language == null)
        {
            return;
        }

        var translations = item.Translations.ToList();
        if (translations.FirstOrDefault(x => x.LanguageId == language.Id) is { } existing)
        {
            existing.Value = value;
        }
        else
        {
            translations.Add(new DictionaryTranslation(language, value));
        }

        item.Translations = translations;
    }

    /// <summary>Saves: DictionaryItemSavedNotification.</summary>
    public void Save(IDictionaryItem dictionaryItem, int userId = Constants.Security.SuperUserId)
    {
        Store.Save(dictionaryItem);
        Publish(new DictionaryItemSavedNotification(dictionaryItem, new EventMessages()));
    }

    /// <summary>Deletes the item and the items below it: DictionaryItemDeletedNotification for each.</summary>
    public void Delete(IDictionaryItem dictionaryItem, int userId = Constants.Security.SuperUserId)
    {
        foreach (var item in GetDictionaryItemDescendants(dictionaryItem.Key).Reverse().Append(dictionaryItem))
        {
            Store.Remove(item.Id);
            Publish(new DictionaryItemDeletedNotification(item, new EventMessages()));
        }
    }
}
