using System;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Physical;

/// <summary>
///  this is the object we build to represent a physical file (in umbraco media)
/// 
///  we don't have a real umbraco file so we create one from the file path. 
/// </summary>
/// <remarks>
///  you can't save these objects.
/// </remarks>
public class MediaFile(string path) : IEntity, IDeepCloneable
{
    /// <summary>
    /// Stands in for a file in the media folder, with no media item behind it.
    /// </summary>
    public string FilePath { get; set; } = path;

    /// <summary>
    /// Id and Key come from the lower-cased path, so the same path in any case gives the same
    /// identity within a run.
    /// </summary>
    public int Id { get; set; } = path.ToLower().GetHashCode();
    public Guid Key { get; set; } = path.ToLower().GetHashCode().ToGuid();

    public DateTime CreateDate { get; set; }

    public DateTime UpdateDate { get; set; }

    public DateTime? DeleteDate { get; set; }

    /// <summary>
    /// No identity, so DeepClone returns the same instance and ResetIdentity has nothing to change.
    /// </summary>
    public bool HasIdentity => false;

    public object DeepClone()
        => this;

    // shouldn't do anything as we have no identity
    public void ResetIdentity() { }
}
