// Stand-in for the sync library's uSync.Core.DataTypes namespace (not available here):
// data type configuration serializers and their collection.
using Umbraco.Cms.Core.Composing;
using Umbraco.Extensions;

namespace uSync.Core.DataTypes;

/// <summary>
///  Knows about the configuration of some property editors.
/// </summary>
public interface IConfigurationSerializer
{
    string Name { get; }
    string[] Editors { get; }
}

/// <summary>
///  Base for configuration serializers.
/// </summary>
public abstract class ConfigurationSerializerBase
{ }

public class ConfigurationSerializerCollectionBuilder
    : LazyCollectionBuilderBase<ConfigurationSerializerCollectionBuilder, ConfigurationSerializerCollection, IConfigurationSerializer>
{
    protected override ConfigurationSerializerCollectionBuilder This => this;
}

/// <summary>
///  Every configuration serializer found in the loaded assemblies.
/// </summary>
public class ConfigurationSerializerCollection : BuilderCollectionBase<IConfigurationSerializer>
{
    public ConfigurationSerializerCollection(Func<IEnumerable<IConfigurationSerializer>> items)
        : base(items)
    { }

    /// <summary>
    ///  The first serializer for an editor alias, or null.
    /// </summary>
    public IConfigurationSerializer? GetSerializer(string editorAlias)
        => this.FirstOrDefault(x => x.Editors.InvariantContains(editorAlias));
}
