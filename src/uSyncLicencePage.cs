/*
 * Describes the licence page as a back-office add-on and expansion, with a fixed alias, names,
 * icon, sort order and a view under the plugin folder.
 */
using System;

using uSync.BackOffice.Models;

namespace uSync.Expansions.Core;

public class uSyncLicencePage : ISyncAddOn, ISyncExpansion
{
    public string Alias => "licence";

    public string Name => "Complete";

    public string Version => typeof(uSyncExpansions).Assembly.GetName().Version.ToString(3);

    public int TrialPeriod => 120;

    public string Icon => "icon-certificate";

    public string View => uSyncExpansions.PluginFolder + "licence.html";

    public string DisplayName => "Licence";

    public int SortOrder => 99;
}
