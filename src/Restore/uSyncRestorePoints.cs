using System;

namespace uSync.Expansions.Core.Restore;

/// <summary>
///  Control bits of uSync.Restore
/// </summary>
public static class uSyncRestorePoints
{
    /// <summary>
    /// Also the key the licence check uses, and the tree node Id.
    /// </summary>
    public const string AppName = "uSyncRestore";
    public const string TreeAlias = "uSyncRestore";

    /// <summary>
    ///  Plugin Folder for uSyncRestore Points, this just makes our lives easier when linking to assets.
    /// </summary>
    public const string PluginFolder = "/App_Plugins/uSyncRestore/";

    /// <summary>
    ///  Alias of the strategy set we are to handle
    /// </summary>
    public static string HandlerSet = "Restore";

    /// <summary>
    ///  our own version of the running version, used for licencing
    /// </summary>
    public static System.Version VersionValue = new (1, 0);

    /// <summary>
    /// Folder name, and below it the file name, used for restore point storage.
    /// </summary>
    public static string RestoreFolder = "restore";


    public static string RestoreFile = "restore.json";

    /// <summary>
    ///  Names of the strategies within this library
    /// </summary>
    public static class Strategies
    {
        public static string Create = "restorePointCreate";
        public static string Report = "restorePointReport";
        public static string Restore = "restorePointRestore";
        public static string CreateAndRestore = "restorePointCreateAndRestore";
    }

    public static class Configuration
    {
        /// <summary>
        /// Both config sections sit under this prefix, so "Handlers" reads from
        /// uSync:Restore:Handlers.
        /// </summary>
        private const string _optionsPrefix = "uSync:Restore:";

        /// <summary>
        ///  Settings relating to the available handlers
        /// </summary>
        internal const string HandlerSettings = _optionsPrefix + "Handlers";

        internal const string RestoreSettings = _optionsPrefix + "Settings";
    }

    /// <summary>
    ///  Well known session option used by the restore options
    /// </summary>
    public static class Options
    {
        // page options
        public const string RestoreId = "restore_id";
        /// <summary>
        /// Keys stored in a request's Options dictionary; renaming one breaks reading values saved
        /// under the old name.
        /// </summary>
        public const string RestoreClean = "restore_clean";
        public const string RestoreAlias = "restore_alias";

        // session options
        public const string RestoreStep = "restore_step";
        public const string RestorePage = "restore_page";
    }
}
