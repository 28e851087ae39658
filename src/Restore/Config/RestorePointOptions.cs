/*
 * Restore point settings: where restore points are stored, the age and count limits for keeping
 * them, and which handler groups and handler set a restore covers.
 */
namespace uSync.Expansions.Core.Restore.Config;
public class RestorePointOptions
{
    public int KeepForDays { get; set; }

    public string RestoreFolder { get; set; } = "/uSync/Restore";

    public bool CleanUp { get; set; } = true;

    public int KeepLast { get; set; } = 10;

    /// <summary>
    ///  restore content and settings
    /// </summary>
    public string RestoreGroups { get; set; } = "Settings,Content,Forms";

    public string RestoreSet { get; set; } = uSyncRestorePoints.HandlerSet;

}
