using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace uSync.Expansions.Core;

/// <summary>
///  base response object a package method
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class SyncPackResponseBase
{

    /// <summary>
    ///  add additional data to this response, that wont be 
    ///  typed.
    /// </summary>
    public Dictionary<string, object> AdditionalData { get; set; } = [];


    /// <summary>
    ///  default constructor (which is certain to fail)
    /// </summary>
    public SyncPackResponseBase() { }

    /// <summary>
    /// Only sets Success; Message stays null, Total is zero and AllPagesProcessed is false, so a
    /// caller that pages until AllPagesProcessed must set it itself.
    /// </summary>
    public SyncPackResponseBase(bool success)
    {
        // Success drives the implicit bool conversion below, so "if (response)" reads this value.
        Success = success;
    }

    #region Paging

    /// <summary>
    ///  The total number of items being processed (in this request)
    /// </summary>
    public int Total { get; set; }

    #endregion 

    /// <summary>
    /// Did we succeed
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Error message saying why things went wrong.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Do we think we have finished
    /// </summary>
    public bool AllPagesProcessed { get; set; }

    /// <summary>
    ///  if this is in a boolean context, should return success.
    /// </summary>
    public static implicit operator bool(SyncPackResponseBase r) => r.Success;
}
