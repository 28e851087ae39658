using System.Collections.Generic;

using uSync.Core.Serialization;
using uSync.Core.Tracking;

namespace uSync.Expansions.Core.Physical;

/// <summary>
///  the file tracker, works as a normal sync tracker, except we add the file hash.
/// 
///  this means that if a file is altered without Umbraco chainging the meta file (such as 
///  with a add to publish) then using transform we can compare the uSync file with the 
///  phyical file and so work out if something changed and needs reporting (and publishing)
/// </summary>
public class MediaFileTracker : SyncXmlTracker<MediaFile>
{
    /// <summary>
    /// Tracks the file hash as well as the normal fields, so content changes are reported.
    /// </summary>
    public MediaFileTracker(SyncSerializerCollection serializers) : base(serializers) { }

    /// <summary>
    /// The path must match where the serializer puts FileHash, directly under the root.
    /// </summary>
    public override List<TrackingItem> TrackingItems => new()
    {
        TrackingItem.Single("FileHash", "/FileHash"),
    };
}
