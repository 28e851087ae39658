using System.Collections.Generic;
using System.Text.Json;

using Umbraco.Extensions;

namespace uSync.Expansions.Core.Extensions
{
    /// <summary>
    ///  Extenssions for dictionaries
    /// </summary>
    public static class IDictionaryExtensions
    {
        /// <summary>
        ///  gets a value from a dictionary of objects, but can be converted
        ///  to an expected type.
        /// </summary>
        public static TResult? ValueOrDefault<TResult>(this IDictionary<string, object>? dictionary, string key, TResult? defaultValue)
        {
            if ((dictionary is not null) && dictionary.ContainsKey(key))
            {
                // A direct conversion is tried first. JSON-deserialised values arrive as
                // JsonElement, which often will not convert directly.
                var result = dictionary[key].TryConvertTo<TResult?>();
                if (result.Success)
                    return result.Result;

                // severe format annoyance with Json, it nothing you supply will work
                if (dictionary[key] is JsonElement je)
                {
                    // The raw JSON text is converted as a fallback. For strings this text still
                    // has its quotes.
                    result = je.GetRawText().TryConvertTo<TResult?>();
                    if (result.Success) return result.Result;
                }
            }
            return defaultValue;
        }

        /// <summary>
        ///  set or update a value in a dictionary o objects
        /// </summary>
        public static void SetValue<TResult>(this IDictionary<string, object>? dictionary, string key, TResult value)
        {
            // When dictionary is null, a fresh local dictionary gets the value and is then
            // dropped, so the caller sees no change.
            dictionary ??= new Dictionary<string, object>();
            dictionary[key] = value!;
        }
    }
}
