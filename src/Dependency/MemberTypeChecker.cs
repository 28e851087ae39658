/*
 * Collects the dependencies of a member type in the same shape as for media types: the type
 * itself, then its data types and compositions when dependencies are requested, then its children.
 */
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class MemberTypeChecker : ContentTypeBaseChecker<IMemberType>, ISyncDependencyChecker<IMemberType>
{
    public MemberTypeChecker(IEntityService entityService, IDataTypeService dataTypeService, ILocalizationService localizationService) 
        : base(entityService, dataTypeService, localizationService) { }

    public override UmbracoObjectTypes ObjectType => UmbracoObjectTypes.MemberType;

    /// <summary>
    /// Compositions are placed at one below the member-type order so they sort first. Children are
    /// always requested from CalcChildren with the caller's flags.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(IMemberType item, DependencyFlags flags)
    {
        if (item is null)
            return Enumerable.Empty<uSyncDependency>();

        var dependencies = new List<uSyncDependency>();

        dependencies.Add(item.CreateDependency(DependencyFlags.None));

        if (flags.HasFlag(DependencyFlags.IncludeDependencies))
        {
            dependencies.AddRange(CalcDataTypeDependencies(item));
            dependencies.AddRange(CalcCompositions(item, DependencyOrders.MemberTypes - 1));
        }

        dependencies.AddRange(CalcChildren(item.Id, flags));

        return dependencies;
    }
}
