using uSync.Core.DataTypes;
using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency.DataTypes;

/// <summary>
/// Interface for a configuration serializer that returns dependencies
/// </summary>
internal interface IConfigurationDependencySerializer : IConfigurationSerializer
{
    /// <summary>
    /// Get a set of dependencies for the datatype serializer.
    /// </summary>
    /// <param name="configuration">datatype configuration</param>
    /// <param name="flags">dependency flags</param>
    /// <returns>list of dependencies</returns>
    IEnumerable<uSyncDependency> GetDependencies(object configuration, DependencyFlags flags);
}
