/*
 * Reports a macro as one dependency at the macro order. The result does not change with the flags
 * passed in.
 */
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using Umbraco.Extensions;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class MacroChecker : ISyncDependencyChecker<IMacro>
{
    private readonly IDataTypeService dataTypeService;
    private readonly IMacroService macroService;
    public MacroChecker(IDataTypeService dataTypeService, IMacroService macroService)
    {
        this.dataTypeService = dataTypeService;
        this.macroService = macroService;
    }    

    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Unknown;

    /// <summary>
    /// The iterator yields nothing for a null macro and otherwise exactly one entry. Level is not
    /// set, so it keeps the default of uSyncDependency.
    /// </summary>
    public IEnumerable<uSyncDependency> GetDependencies(IMacro item, DependencyFlags flags)
    {
        if (item is null) yield break;

        yield return new uSyncDependency
        {
            Name = item.Name,
            Udi = item.GetUdi(),
            Order = DependencyOrders.Macros,
            Flags = DependencyFlags.None,
        };

    }

}
