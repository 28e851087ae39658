/*
 * Holds the shared names, aliases, folder names, icon classes and sort orders for the package,
 * grouped into nested static classes by area. Most values are compile-time constants. The static
 * fields among them are worked out once, at type initialisation. The builder extensions read the
 * Settings keys from configuration and use the Handlers names to build disabled-handler lists, and
 * the manifest filter and licence page build their paths from PluginFolder.
 */
using System;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Manifest;

namespace uSync.Expansions.Core;

/// <summary>
///  extra details and names
/// </summary>
/// <remarks>
///  this is more central than uSyncConstants as it is just about names
///  and not settings... 
/// </remarks>
public static class uSyncExpansions
{
    public const string BaseName = "uSync";

    public const string Alias = "uSyncComplete";
    public const string Name = "uSync Complete";
    /// <summary>
    /// This is fixed text. The version put into the manifest comes from LiveVersion, which reads
    /// the assembly instead.
    /// </summary>
    public const string Version = "9.0.0";
    public const string Url = "https://vendor.example/uSync/";

    public const string TreeAlias = "uSyncExpansions";
    public const string PluginFolder = "/App_Plugins/uSyncExpansions/";

    public static string LiveVersion = typeof(uSyncExpansions).Assembly.GetName().Version.ToString();

    public static DateTime ReleaseDate = new DateTime(2019, 9, 13);

    public static class Settings
    {
        /// <summary>
        /// These are configuration keys, not values. AdduSyncCompleteCore reads EnablePeopleEdition
        /// with a default of false, so the People handlers stay disabled unless this key is set to
        /// true.
        /// </summary>
        public static string EnablePeopleEdition = "uSync:People:EnabledDefault";
        public static string EnableFiles = "uSync:Files:EnabledDefault"; 
    }

    public static class Conventions
    {
        public static string[] KnownFolders = new[] {
           "~/Views","~/wwwroot/css", "~/wwwroot/scripts"
        };

        public static string[] KnownSystemFolders = new[] {
            "~/App_Plugins", "~/bin"
        };

        /// <summary>
        /// After C# escaping, each entry reads bin[\\/]uSync. Read as a regular expression, the
        /// character class matches either a backslash or a forward slash, so one pattern fits both
        /// path separators.
        /// </summary>
        public static string[] KnownExclusions = new[] {
            "bin[\\\\/]uSync", "App_Plugins[\\\\/]uSync"
        };

        /// <summary>
        /// An empty array rather than null, so code that loops over the replacements simply does
        /// nothing.
        /// </summary>
        public static string[] KnownReplacements = Array.Empty<string>();
    }

    public static class Queue
    {
        public const string AppAlias = "uSyncQueue";
        public const string AppVersion = "1.0";
        public const string TreeAlias = "uSyncQueue";
        public const string PluginFolder = "/App_Plugins/uSyncQueue/";
        public const string QueueTable = "uSyncQueue";
        public const string LogTable = "uSyncAuditLog";

        /// <summary>
        /// Taken from DateTime.Now once, at type initialisation. It is therefore local time and
        /// stays fixed for the life of the process instead of moving forward each day.
        /// </summary>
        public static DateTime ScheduledMinDate = DateTime.Now.AddYears(-10);
    }

    public static class EntityTypes
    {
        public const string PublicAccess = "protect";
        public const string Domains = "domain";
        public const string Default = "_default_";
    }

    public static class Folders
    {
        public const string uSyncFolder = "uSync";
        public const string packFolder = "pack";
        public const string receiveFolder = "receive";
        public const string incomingFolder = "incoming";

        public const string timeMachineFolder = "TimeMachine";

        public const string cacheFolder = "cache";
        public const string dependencyCacheFile = "dependencies.json";
        public const string exportCacheFolder = "exports";
        public const string filesHashes = "files.config";
        public const string systemHashes = "system.config";

        public const string safeFileNames = "_names.json";
    }

    public static class Handlers
    {
        /// <summary>
        /// These strings are what the builder extensions add to DisabledHandlers, so each one has
        /// to match the name of the handler it is meant to switch off exactly.
        /// </summary>
        public const string PublishedContentHandler = "PublishedContentHandler";
        public const string MediaFileHandler = "MediaFileHandler";
        public const string MemberHandler = "MemberHandler";
        public const string MemberGroupHandler = "MemberGroupHandler";
        public const string UserHandler = "UserHandler";
        public const string UserGroupHandler = "UserGroupHandler";
        public const string PublicAccessHandler = "PublicAccessHandler";

    }

    public static class Icons
    {
        /// <summary>
        /// Each suffix starts with a space, so appending it adds a second CSS class. For example,
        /// Calculate becomes "icon-settings usync-cogs".
        /// </summary>
        private const string _jump = " usync-jump";
        private const string _truck = " usync-truck";
        private const string _cogs = " usync-cogs";
        private const string _flip = " usync-flip-icon";

        public const string Default = "icon-infinity";
        public const string Calculate = "icon-settings" + _cogs;
        public const string Export = "icon-box";
        public const string Media = "icon-pictures-alt-2";
        public const string Validate = "icon-plugin";
        public const string Import = "icon-box";
        public const string Files = "icon-script";
        public const string Check = "icon-slideshow";
        public const string Clean = "icon-brush-alt-2";
        public const string Report = "icon-slideshow";
        public const string Finalize = "icon-box";
        public const string Push = "icon-shipping" + _truck;
        public const string Prepare = "icon-slideshow";
        public const string ExportAnimated = "icon-box" + _jump;
        public const string RestorePoint = "icon-pushpin";
        public const string Publish = "icon-infinity";
        public const string Post = "icon-setting";
        /// <summary>
        /// Two suffixes stack here, giving "icon-shipping usync-flip-icon usync-truck".
        /// </summary>
        public const string Fetch = "icon-shipping" + _flip + _truck;
        public const string Extract = "icon-box";
        public const string Compress = "icon-box";
        public const string Complete = "icon-check";
        public const string Error = "icon-alert-alt";
    }

    public static class Restore
    {
        public const string AppAlias = "uSyncRestore";
        public const string AppVersion = "1.0";
        public const string TableName = "uSyncRestore";
    }

    public static class SortOrder
    {
        /// <summary>
        /// The values step by five, so an entry can sort between any two of these without
        /// renumbering them.
        /// </summary>
        public const int Exporter = 10;
        public const int Restore = 15;
        public const int Snapshots = 20;
        public const int People = 25;
        public const int Publisher = 30;
        public const int Audit = 35;


    }
}
