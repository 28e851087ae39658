/*
 * Identifies a processing strategy by alias and exposes its list of processing actions.
 */
using uSync.Expansions.Core.Processing.Models;

namespace uSync.Expansions.Core.Processing.Strategy;

public interface ISyncProcessingStrategy
{
    string Alias { get; }
    IList<SyncProcessingAction> Actions { get; }
}
