// Stand-in for Umbraco 13's LocalizationService: the ILocalizationService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryLocalizationService : global::Umbraco.Cms.Core.Services.ILocalizationService
{
    global::System.Collections.Generic.Dictionary<string, global::System.Guid> global::Umbraco.Cms.Core.Services.ILocalizationService.GetDictionaryItemKeyMap() => throw new global::System.NotSupportedException();
}
