namespace uSync.Expansions.Core.Models;

/// <summary>
///  helpers for showing progress towards a series of steps.
/// </summary>
/// <remarks>
///  We only use the steps with icons in the progress bar, and
///  any steps after those are marked as complete.
/// </remarks>
public static class SyncStepProgressHelper
{
    /// <summary>
    ///  create a list of steps to use in a progress report
    /// </summary>
    public static SyncStepsProgress UpdateProgress(
        IEnumerable<SyncStepBase> steps,
        int currentStepIndex)
    {
        // Materialised once so the steps are enumerated a single time and can be indexed.
        var stepsList = steps.ToList();

        // only include steps that have icons
        var iconSteps = new List<IconStep>();

        for (int i = 0; i < stepsList.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(stepsList[i].Icon))
            {
                iconSteps.Add(new IconStep
                {
                    Index = i,
                    Icon = stepsList[i].Icon,
                    Name = stepsList[i].Name
                });
            }
        }

        // Determine statuses - work backwards to find the in-progress step
        bool foundInProgress = false;

        // Walking back from the last icon step, the first one at or before the current index is in
        // progress and all earlier ones are complete. With icons at 0, 2 and 5 and a current index
        // of 3: 5 pending, 2 in progress, 0 complete.
        for (int i = iconSteps.Count - 1; i >= 0; i--)
        {
            if (iconSteps[i].Index > currentStepIndex)
            {
                iconSteps[i].Status = StepStatus.Pending;
            }
            else if (!foundInProgress)
            {
                foundInProgress = true;
                iconSteps[i].Status = StepStatus.InProgress;
            }
            else
            {
                iconSteps[i].Status = StepStatus.Complete;
            }
        }

        // Ensure currentStepIndex doesn't exceed the array bounds
        int safeIndex = currentStepIndex < stepsList.Count
            ? currentStepIndex
            : stepsList.Count - 1;

        // An index past the end is clamped to the last step; an empty list or a negative index
        // throws.
        return new SyncStepsProgress
        {
            CurrentStepIndex = safeIndex,
            CurrentStepName = stepsList[safeIndex].Name,
            Steps = iconSteps
        };
    }

    /// <summary>
    ///  Internal class we just use to help us order the steps
    /// </summary>
    private class IconStep : SyncStepStatus
    {
        public int Index { get; set; }
    }
}
