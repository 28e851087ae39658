using Microsoft.Extensions.Logging;

using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;

using uSync.Core;
using uSync.Core.Models;
using uSync.Core.Serialization;

using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Physical;

/// <summary>
///  serializer that works based on the physical file 
/// </summary>
[SyncSerializer("50FD81D5-A3FE-4734-9A59-E5283AD0E66A", "MediaFileSerializer", "MediaFile")]
public class MediaFileSerializer : SyncSerializerBase<MediaFile>, ISyncSerializer<MediaFile>
{
    private readonly IMediaService mediaService;

    public MediaFileSerializer(
        IEntityService entityService,
        IMediaService mediaService,
        ILogger<MediaFileSerializer> logger) : base(entityService, logger)
    {
       this.mediaService = mediaService;
    }

    /// <summary>
    ///  Serialize a media file.
    /// 
    ///  
    /// </summary>
    /// <remarks>
    ///  our serialization isn't true, we don't save these files back to the umbraco media folder.
    /// 
    ///  what we create here is the structure needed so the handler feels like we've loaded an item, 
    /// </remarks>
    protected override SyncAttempt<XElement> SerializeCore(MediaFile item, SyncSerializerOptions options)
    {
        // The key must be worked out the same way as the handler's file name, or exports and
        // lookups will not line up.
        var node = new XElement(ItemType,
                // guid is from the hashed path - so we use the same approch in handler to get the item.
                new XAttribute("Key", item.FilePath.GetDeterministicHashCode().ToGuid()),
                new XAttribute("Alias", item.FilePath)
           );

        // we do this, because the last thing Umbraco does is compare the file hashes between versions. 
        // so it can tell when a file has changed. 
        node.Add(GetFileHash(item.FilePath));

        return SyncAttempt<XElement>.SucceedIf(node != null, item.FilePath, node, typeof(MediaFile), ChangeType.Export);
    }

    private XElement GetFileHash(string path)
    {
        if (!string.IsNullOrWhiteSpace(path))
        {
            // Forces one leading slash, e.g. "media/a.jpg" and "/media/a.jpg" both become
            // "/media/a.jpg".
            var filePath = "/" + path.TrimStart('/');

            using (var s = mediaService.GetMediaFileContentStream(filePath))
            {
                if (s != null)
                {
                    // MD5 is used unless only FIPS algorithms are allowed, then SHA1; two sites
                    // compare equal only if both use the same algorithm.
                    using (var hasher = !CryptoConfig.AllowOnlyFipsAlgorithms ? MD5.Create() : (HashAlgorithm)SHA1.Create())
                    {
                        // Hash from the start of the stream.
                        s.Seek(0, SeekOrigin.Begin);
                        var hash = hasher.ComputeHash(s);
                        return new XElement("FileHash", hash);
                    }
                }
            }
        }

        // An empty hash when there is no path or no stream, so the element always exists for the
        // tracker.
        return new XElement("FileHash", string.Empty);
    }

    /// <summary>
    ///  we have one -> the alias (the path from the file) 
    /// </summary>
    protected override SyncAttempt<MediaFile?> DeserializeCore(XElement node, SyncSerializerOptions options)
    {
        // Only the path is read back from the XML; key and hash are ignored and the file is not
        // written.
        var mediaFile = new MediaFile(node.GetAlias());
        return SyncAttempt<MediaFile>.Succeed(mediaFile.FilePath, mediaFile, typeof(MediaFile), ChangeType.Import);
    }

    // never find by key
    public override MediaFile? FindItem(Guid key) => null;

    // a key string will always be the alias
    // which is the file path relative to the umbraco media folder

    public override MediaFile? FindItem(string alias)
    {
        // Leading slashes are normalized like in GetFileHash before asking the media store.
        var mediaPath = "/" + alias.TrimStart('/');
        try
        {
            // A size of -1 is read as "no such file".
            if (mediaService.GetMediaFileSize(mediaPath) != -1)
            {
                return new MediaFile(alias);
            }
        }
        catch (Exception ex)
        {
            // A lookup error is logged and treated as not found, so one bad path does not stop the
            // run.
            logger.LogWarning(ex, "Error getting inline media path " + mediaPath);
        }

        return null;
    }

    public MediaFile? Find(string alias)
        => FindItem(alias);

    public override string ItemAlias(MediaFile item)
        => item.FilePath;

    // never find by id.
    public override MediaFile? FindItem(int id) => default;

    // no saving and deleting of items, in the traditional sense. 
    public override void SaveItem(MediaFile item) { /* nothing to do */ }
    /// <summary>
    /// Import and delete have no effect on the physical file.
    /// </summary>
    public override void DeleteItem(MediaFile item) { /* nothing to do */ }
}
