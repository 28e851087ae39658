// Stand-in for the sync library's uSync.Core namespace (not available here): the change enum,
// action types, constants and the small XML/string/list helpers that the add-on calls.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Extensions;

using uSync.Core.Serialization;

namespace uSync.Core;

/// <summary>
///  What happened (or would happen) to an item. NoChange is 0, so "Change > NoChange" means a change.
/// </summary>
public enum ChangeType
{
    NoChange = 0,
    Export,
    Import,
    Update,
    WillChange,
    Clean,
    Delete,
}

/// <summary>
///  Kind of an empty marker node (see <see cref="SyncXElementExtensions.MakeEmpty"/>).
/// </summary>
public enum SyncActionType
{
    Clean = 1,
}

public static class uSyncConstants
{
    public static class Serialization
    {
        public const string Content = "Content";
    }
}

/// <summary>
///  Maps entity type names (udi entity types) to Umbraco object types.
/// </summary>
public static class uSyncObjectType
{
    /// <summary>
    ///  Unknown for any entity type Umbraco cannot map.
    /// </summary>
    public static UmbracoObjectTypes ToUmbracoObjectType(string entityType)
    {
        if (string.IsNullOrWhiteSpace(entityType)) return UmbracoObjectTypes.Unknown;
        try
        {
            return UdiEntityTypeHelper.ToUmbracoObjectType(entityType);
        }
        catch (NotSupportedException)
        {
            return UmbracoObjectTypes.Unknown;
        }
    }
}

/// <summary>
///  Gives handlers the serializers that are registered for an item type.
/// </summary>
public interface ISyncItemFactory
{
    IEnumerable<ISyncSerializer<TObject>> GetSerializers<TObject>();
}

public static class SyncXElementExtensions
{
    /// <summary>
    ///  The node's "Key" attribute as a Guid (Guid.Empty if missing or not a Guid).
    /// </summary>
    public static Guid GetKey(this XElement node)
        => Guid.TryParse(node?.Attribute("Key")?.Value, out var key) ? key : Guid.Empty;

    /// <summary>
    ///  The node's "Alias" attribute (empty if missing).
    /// </summary>
    public static string GetAlias(this XElement node)
        => node?.Attribute("Alias")?.Value ?? string.Empty;

    /// <summary>
    ///  The element's value converted to T, or the default when the element is missing, empty or
    ///  does not convert.
    /// </summary>
    public static T ValueOrDefault<T>(this XElement? node, T defaultValue)
        => ConvertOrDefault(node?.Value, defaultValue);

    /// <summary>
    ///  The attribute's value converted to T, or the default when missing or not convertible.
    /// </summary>
    public static T ValueOrDefault<T>(this XAttribute? attribute, T defaultValue)
        => ConvertOrDefault(attribute?.Value, defaultValue);

    private static T ConvertOrDefault<T>(string? value, T defaultValue)
    {
        if (string.IsNullOrWhiteSpace(value)) return defaultValue;
        if (typeof(T) == typeof(string)) return (T)(object)value;
        var attempt = value.TryConvertTo<T>();
        return attempt.Success && attempt.Result is not null ? attempt.Result : defaultValue;
    }

    /// <summary>
    ///  Builds the empty marker node for an item: &lt;Empty Key="" Alias="" Change="" /&gt;.
    /// </summary>
    public static XElement MakeEmpty(this Guid key, SyncActionType change, string alias)
        => new("Empty",
            new XAttribute("Key", key),
            new XAttribute("Alias", alias ?? string.Empty),
            new XAttribute("Change", change));
}

public static class SyncStringExtensions
{
    /// <summary>
    ///  A hash of the string that is the same in every process (string.GetHashCode is not).
    /// </summary>
    public static int GetDeterministicHashCode(this string value)
    {
        var hash = MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
        return BitConverter.ToInt32(hash, 0);
    }
}

public static class SyncGuidExtensions
{
    /// <summary>
    ///  The first <paramref name="length"/> hex characters of the key (no dashes).
    /// </summary>
    public static string ToShortKeyString(this Guid key, int length)
    {
        var text = key.ToString("N");
        return length >= text.Length || length <= 0 ? text : text[..length];
    }
}

public static class SyncEnumerableExtensions
{
    /// <summary>
    ///  Keeps the first item for each key; null keys are treated as one key.
    /// </summary>
    public static IEnumerable<TObject> SafeDistinctBy<TObject, TKey>(this IEnumerable<TObject> items, Func<TObject, TKey> keySelector)
    {
        var seen = new HashSet<TKey>();
        var seenNull = false;
        foreach (var item in items)
        {
            var key = keySelector(item);
            if (key is null)
            {
                if (seenNull) continue;
                seenNull = true;
                yield return item;
            }
            else if (seen.Add(key))
            {
                yield return item;
            }
        }
    }

    /// <summary>
    ///  Adds the item unless it is null.
    /// </summary>
    public static void AddNotNull<TObject>(this IList<TObject> list, TObject? item)
    {
        if (item is not null) list.Add(item);
    }
}
