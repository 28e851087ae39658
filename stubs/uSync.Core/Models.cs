// Stand-in for the sync library's uSync.Core.Models namespace (not available here): the result of
// a serialize or deserialize call.
namespace uSync.Core.Models;

/// <summary>
///  Outcome of one serializer step: success, the item, and what changed.
/// </summary>
public class SyncAttempt<TObject>
{
    private SyncAttempt(bool success, string name, TObject? item, Type itemType, ChangeType change)
    {
        Success = success;
        Name = name;
        Item = item;
        ItemType = itemType;
        Change = change;
    }

    public bool Success { get; }
    public string Name { get; }
    public TObject? Item { get; }
    public Type ItemType { get; }
    public ChangeType Change { get; }

    public static SyncAttempt<TObject> Succeed(string name, TObject? item, Type itemType, ChangeType change)
        => new(true, name, item, itemType, change);

    /// <summary>
    ///  Success when <paramref name="condition"/> holds; otherwise a failure with no change.
    /// </summary>
    public static SyncAttempt<TObject> SucceedIf(bool condition, string name, TObject? item, Type itemType, ChangeType change)
        => condition
            ? new(true, name, item, itemType, change)
            : new(false, name, item, itemType, ChangeType.NoChange);
}
