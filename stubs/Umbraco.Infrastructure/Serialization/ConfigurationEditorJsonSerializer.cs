// Stand-in for Umbraco 13's ConfigurationEditorJsonSerializer (Umbraco.Cms.Infrastructure, not
// served on NuGet): the JSON serializer data types use for their configuration, on Newtonsoft.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Cms.Core.Serialization;

namespace Umbraco.Cms.Infrastructure.Serialization;

public class ConfigurationEditorJsonSerializer : IConfigurationEditorJsonSerializer
{
    private static readonly JsonSerializerSettings s_settings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        Formatting = Formatting.None,
    };

    public string Serialize(object? input) => JsonConvert.SerializeObject(input, s_settings);

    public T? Deserialize<T>(string input) => JsonConvert.DeserializeObject<T>(input, s_settings);

    /// <summary>
    ///  The value at <paramref name="key"/> of a JSON object, as T.
    /// </summary>
    public T? DeserializeSubset<T>(string input, string key)
    {
        var token = JObject.Parse(input)[key];
        return token is null ? default : token.ToObject<T>(JsonSerializer.Create(s_settings));
    }
}
