/*
 * Copies handler settings into a new HandlerSettings, so the copy's Settings dictionary can be
 * changed without changing the source's.
 */
using uSync.BackOffice.Configuration;

namespace uSync.Expansions.Core;

public static class SyncHandlerFactoryExtensions
{
    public static HandlerSettings Clone(this HandlerSettings settings)
    {
        // Settings gets its own new dictionary, an empty one when the source has none; the other
        // values are assigned directly from the source.
        return new HandlerSettings
        {
            Enabled = settings.Enabled,
            Actions = settings.Actions,
            FailOnMissingParent = settings.FailOnMissingParent,
            GuidNames = settings.GuidNames,
            UseFlatStructure = settings.UseFlatStructure,
            Settings = settings.Settings != null
                ? new Dictionary<string, string>(settings.Settings)
                : new Dictionary<string, string>()
        };
    }
}
