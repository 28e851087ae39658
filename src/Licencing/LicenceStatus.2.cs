using System.Text.Json.Serialization;

using Newtonsoft.Json.Converters;

namespace uSync.Expansions.Core.Licencing;

/// <summary>
/// Serialised by name, so renaming a member changes stored JSON.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))] // for newtonsoft json.net support
public enum LicenceStatus
{
    /// <summary>
    /// Failure states sit in 1–7, usable ones at 10 and above.
    /// </summary>
    Loaded = 00,

    BadFormat = 01,
    Invalid = 02,
    BadHost = 03,
    Expired = 04,
    TrialExpired = 05,
    Unverified = 06,
    Missing = 07,

    Valid = 10,
    Trial = 11
}
