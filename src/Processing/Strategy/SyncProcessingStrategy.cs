using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Composing;

namespace uSync.Expansions.Core.Processing.Strategy;

/// <summary>
/// Sync Processing strategy collection
/// </summary>
public class SyncProcessingStrategyCollection : BuilderCollectionBase<ISyncProcessingStrategy>
{
    /// <summary>
    /// Create an instance of the collection
    /// </summary>
    /// <param name="items"></param>
    public SyncProcessingStrategyCollection(Func<IEnumerable<ISyncProcessingStrategy>> items)
        : base(items)
    { }

    /// <summary>
    /// Find a strategy that matches the alias passed
    /// </summary>
    /// <param name="alias"></param>
    /// <returns></returns>
    public ISyncProcessingStrategy? Find(string? alias)
        => this.FirstOrDefault(x => x.Alias.Equals(alias, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
///  Sync Processing Strategy collection builder
/// </summary>
public class SyncProcessingStrategyCollectionBuilder
    : LazyCollectionBuilderBase<SyncProcessingStrategyCollectionBuilder, SyncProcessingStrategyCollection, ISyncProcessingStrategy>
{
    /// <summary>
    ///  This collection builder.
    /// </summary>
    protected override SyncProcessingStrategyCollectionBuilder This => this;
}
