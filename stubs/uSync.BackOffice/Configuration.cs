// Stand-in for the sync library's uSync.BackOffice.Configuration namespace (not available here):
// the settings classes (bound from configuration), the config service and the runtime-mode check.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Extensions;

namespace uSync.BackOffice.Configuration;

/// <summary>
///  General settings, bound from "uSync:Settings".
/// </summary>
public class uSyncSettings
{
    public const string Section = "uSync:Settings";

    /// <summary>
    ///  The sync root folder (used when <see cref="Folders"/> is empty).
    /// </summary>
    public string RootFolder { get; set; } = "uSync/v13/";

    /// <summary>
    ///  The sync root folders, in the order they are read.
    /// </summary>
    public string[] Folders { get; set; } = [];

    /// <summary>
    ///  The handler set used when none is named.
    /// </summary>
    public string DefaultSet { get; set; } = "Default";
}

/// <summary>
///  Settings for one handler.
/// </summary>
public class HandlerSettings
{
    public bool Enabled { get; set; } = true;

    /// <summary>
    ///  Actions the handler takes part in ("Import", "Export", "Report"); empty or "All" means all.
    /// </summary>
    public string[] Actions { get; set; } = [];

    public bool FailOnMissingParent { get; set; }
    public bool GuidNames { get; set; }
    public bool UseFlatStructure { get; set; } = true;
    public bool CreateClean { get; set; }

    /// <summary>
    ///  Group the handler is listed in; empty means the handler's own group.
    /// </summary>
    public string Group { get; set; } = string.Empty;

    public Dictionary<string, string> Settings { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    ///  Stores the value as text.
    /// </summary>
    public void AddSetting<TObject>(string key, TObject value)
    {
        Settings ??= new(StringComparer.OrdinalIgnoreCase);
        Settings[key] = value?.ToString() ?? string.Empty;
    }

    /// <summary>
    ///  The stored text converted back to T ("True" gives true), or the default.
    /// </summary>
    public TResult GetSetting<TResult>(string key, TResult defaultValue)
    {
        if (Settings is not null && Settings.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
        {
            var attempt = value.TryConvertTo<TResult>();
            if (attempt.Success && attempt.Result is not null) return attempt.Result;
        }
        return defaultValue;
    }
}

/// <summary>
///  A named handler set, bound from "uSync:Sets:{name}".
/// </summary>
public class uSyncHandlerSetSettings
{
    public const string Section = "uSync:Sets";

    /// <summary>
    ///  Aliases of handlers switched off in this set.
    /// </summary>
    public string[] DisabledHandlers { get; set; } = [];

    /// <summary>
    ///  Settings for handlers that have no entry in <see cref="Handlers"/>; its Settings are also
    ///  the base that an entry's Settings are laid over.
    /// </summary>
    public HandlerSettings HandlerDefaults { get; set; } = new();

    /// <summary>
    ///  Per-handler settings by alias.
    /// </summary>
    public Dictionary<string, HandlerSettings> Handlers { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
///  Reads the general settings.
/// </summary>
public class uSyncConfigService
{
    private readonly IOptionsMonitor<uSyncSettings> _settings;

    public uSyncConfigService(IOptionsMonitor<uSyncSettings> settings)
    {
        _settings = settings;
    }

    public uSyncSettings Settings => _settings.CurrentValue;

    /// <summary>
    ///  The sync root folders as configured (relative to the site unless rooted).
    /// </summary>
    public string[] GetFolders()
    {
        var settings = Settings;
        var folders = settings.Folders.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
        return folders.Length > 0 ? folders : [settings.RootFolder];
    }
}

public static class uSyncConfigurationExtensions
{
    /// <summary>
    ///  True when Umbraco:CMS:Runtime:Mode is Production.
    /// </summary>
    public static bool IsUmbracoRunningInProductionMode(this IConfiguration configuration)
        => configuration.GetRuntimeMode() == RuntimeMode.Production;
}
