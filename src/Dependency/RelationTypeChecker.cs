/*
 * Reports a relation type as one dependency at the relation-type order with no flags, whatever
 * flags were passed in.
 */
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using Umbraco.Extensions;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class RelationTypeChecker : ISyncDependencyChecker<IRelationType>
{
    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.RelationType;

    /// <summary>
    /// Yields nothing for a null relation type. Level is left at its default.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(IRelationType item, DependencyFlags flags)
    {
        if (item is null) yield break;

        yield return new uSyncDependency
        {
            Name = item.Name,
            Udi = item.GetUdi(),
            Order = DependencyOrders.RelationTypes,
            Flags = DependencyFlags.None
        };
    }
}
