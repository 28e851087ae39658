// Stand-in for the sync library's uSync.Core.Tracking namespace (not available here): the XML
// tracker base that names which parts of an item's XML are compared, and its tracking items.
// Comparing two XML files for changes is left to later work.
using Umbraco.Cms.Core.Composing;

using uSync.Core.Serialization;

namespace uSync.Core.Tracking;

/// <summary>
///  One tracked part of an item's XML: a name and the XPath to it.
/// </summary>
public class TrackingItem
{
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public bool SingleItem { get; set; }

    /// <summary>
    ///  A tracked value that occurs once in the XML.
    /// </summary>
    public static TrackingItem Single(string name, string path)
        => new() { Name = name, Path = path, SingleItem = true };
}

/// <summary>
///  Any tracker, whatever it tracks.
/// </summary>
public interface ISyncTrackerBase
{ }

public interface ISyncTracker<TObject> : ISyncTrackerBase
{
    List<TrackingItem> TrackingItems { get; }
}

public abstract class SyncXmlTracker<TObject> : ISyncTracker<TObject>
{
    protected readonly SyncSerializerCollection serializers;

    protected SyncXmlTracker(SyncSerializerCollection serializers)
    {
        this.serializers = serializers;
    }

    public abstract List<TrackingItem> TrackingItems { get; }
}

public class SyncTrackerCollectionBuilder
    : LazyCollectionBuilderBase<SyncTrackerCollectionBuilder, SyncTrackerCollection, ISyncTrackerBase>
{
    protected override SyncTrackerCollectionBuilder This => this;
}

/// <summary>
///  Every tracker found in the loaded assemblies.
/// </summary>
public class SyncTrackerCollection : BuilderCollectionBase<ISyncTrackerBase>
{
    public SyncTrackerCollection(Func<IEnumerable<ISyncTrackerBase>> items)
        : base(items)
    { }
}
