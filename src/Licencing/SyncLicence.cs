/*
 * JSON shape for a stored trial licence, with one-letter property names. The expiry is written as
 * a date only in yyyy-MM-dd form, so any time of day is dropped on save.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace uSync.Expansions.Core.Licencing;

internal sealed class SyncLicence
{
    [JsonProperty("e")]
    [JsonConverter(typeof(CustomDateTimeConverter))]
    public DateTime expires { get; set; }

    [JsonProperty("t")]
    public LicenceType type { get; set; }

    [JsonProperty("h")]
    public string? Key { get; set; }
}

internal sealed class CustomDateTimeConverter : IsoDateTimeConverter
{
    public CustomDateTimeConverter() => DateTimeFormat = "yyyy-MM-dd";
}
