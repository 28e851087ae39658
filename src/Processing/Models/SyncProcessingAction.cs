/*
 * Names an action and holds the ordered steps it runs through.
 */
using System.Collections.Generic;

namespace uSync.Expansions.Core.Processing.Models;

public class SyncProcessingAction : SyncProcessingBase<SyncProcessingAction>
{
    public IList<SyncProcessingStep> Steps { get; init; }
}
