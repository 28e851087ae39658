/*
 * Defines one named step of an action, with the icon and description shown in progress messages
 * and an async delegate that runs the step for a request.
 */
using System;
using System.Threading.Tasks;

using Umbraco.Cms.Core;

namespace uSync.Expansions.Core.Processing.Models;

public class SyncProcessingStep : SyncProcessingBase<SyncProcessingStep>
{
    public SyncProcessingStep(string alias, string description, string icon, Func<SyncProcessingRequest, Task<Attempt<SyncProcessingStepResponse>>> process)
    {
        Alias = alias;
        Description = description;
        Icon = icon;
        Process = process;
    }

    /// <summary>
    /// Returns an Attempt wrapping the step's response.
    /// </summary>
    public Func<SyncProcessingRequest, Task<Attempt<SyncProcessingStepResponse>>> Process;
}
