/*
 * Reports a language as one dependency at the language order, at level 0 and with no flags,
 * whatever flags were passed in.
 */
using Umbraco.Cms.Core.Models;
using Umbraco.Extensions;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;
/// <summary>
/// Yields nothing for a null language. The caller's flags play no part in the result.
/// </summary>
public class LanguageChecker : ISyncDependencyChecker<ILanguage>
{
    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Language;

    public IEnumerable<uSyncDependency> GetDependencies(ILanguage item, DependencyFlags flags)
    {
        if (item is null) yield break;

        yield return new uSyncDependency
        {
            Name = item.CultureName,
            Udi = item.GetUdi(),
            Order = DependencyOrders.Languages,
            Flags = DependencyFlags.None,
            Level = 0
        };      
    }
}
