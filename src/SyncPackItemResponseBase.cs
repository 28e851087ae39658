using System.Collections.Generic;


using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using uSync.BackOffice;
using uSync.Core.Sync;

namespace uSync.Expansions.Core;

/// <summary>
///  Base item response.
///  
///  has the items, if we are returning 
///  an item sync (which we almost alway are)
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackItemResponseBase : SyncPackResponseBase
{
    /// <summary>
    /// default responses object
    /// </summary>
    public SyncPackItemResponseBase() { }

    /// <summary>
    /// Only sets Success; Items and Actions stay null, so consumers that enumerate them must check
    /// for null first.
    /// </summary>
    public SyncPackItemResponseBase(bool success)
    {
        // Same rule as the base class: Success is what the implicit bool conversion returns for
        // this response.
        Success = success;
    }

    /// <summary>
    /// Items that have been processed in this sync package.
    /// </summary>
    public IEnumerable<SyncItem> Items { get; set; }

    /// <summary>
    /// Actions we have made during this sync.
    /// </summary>
    public IEnumerable<uSyncAction> Actions { get; set; }
}
