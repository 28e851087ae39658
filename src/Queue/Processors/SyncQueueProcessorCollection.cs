/*
 * Collects the registered queue processors through a lazy collection builder. Callers use it to
 * pick out the processors whose Action matches a given action string.
 */
using System.Collections.Generic;
using System.Linq;

using Umbraco.Cms.Core.Composing;

namespace uSync.Expansions.Core.Queue.Processors;

public class SyncQueueProcessorCollectionBuilder : LazyCollectionBuilderBase<SyncQueueProcessorCollectionBuilder, SyncQueueProcessorCollection, ISyncQueueProcessor>
{
    protected override SyncQueueProcessorCollectionBuilder This => this;
}

public class SyncQueueProcessorCollection(
    System.Func<IEnumerable<ISyncQueueProcessor>> items)
    : BuilderCollectionBase<ISyncQueueProcessor>(items)
{
    /// <summary>
    /// Matching uses string.Equals, which is ordinal and case-sensitive. An action with no
    /// registered processor gives an empty sequence.
    /// </summary>
    public IEnumerable<ISyncQueueProcessor> GetProcessors(string action)
        => this.Where(x => x.Action.Equals(action));
}
