/*
 * Collects the dependencies of a media type: the type itself, then its data types and compositions
 * when dependencies are requested, then whatever the shared children calculation returns for the
 * given flags.
 */
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class MediaTypeChecker : ContentTypeBaseChecker<IMediaType>, ISyncDependencyChecker<IMediaType>
{
    public MediaTypeChecker(IEntityService entityService, IDataTypeService dataTypeService, ILocalizationService localizationService) 
        : base(entityService, dataTypeService, localizationService) { }

    public override UmbracoObjectTypes ObjectType => UmbracoObjectTypes.MediaType;

    /// <summary>
    /// Compositions get the order one below media types so they sort ahead of the type that uses
    /// them. CalcChildren receives the flags and is called whatever flags are set.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(IMediaType item, DependencyFlags flags)
    {
        if (item is null)
            return Enumerable.Empty<uSyncDependency>();

        var dependencies = new List<uSyncDependency>();

        dependencies.Add(item.CreateDependency(DependencyFlags.None));

        if (flags.HasFlag(DependencyFlags.IncludeDependencies))
        {
            dependencies.AddRange(CalcDataTypeDependencies(item));
            dependencies.AddRange(CalcCompositions(item, DependencyOrders.MediaTypes - 1));
        }

        dependencies.AddRange(CalcChildren(item.Id, flags));

        return dependencies;
    }
}
