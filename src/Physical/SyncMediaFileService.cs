/*
 * Copies media files out of Umbraco's media store into a sync folder and writes them back on
 * import. On export, a media item (found by Udi, key, item or raw path) is resolved to its file
 * path, read as a stream through the media service and saved under the target folder. While
 * GenerateSafeMediaNames is set, the file gets a random GUID name, and a _names.json in the same
 * folder maps that name back to the original path. On import, the original path is recovered from
 * that map, or from the path relative to the root, and mapped to the site's media path. Paths with
 * ".." are rejected, and the content is written inside a lock. In the sync folder, paths always
 * start with "/media", whatever media path the site is configured with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.IO;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Entities;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.Core.Mapping;

namespace uSync.Expansions.Core.Physical
{
    public class SyncMediaFileService
    {
        private readonly IEntityService _entityService;
        private readonly IMediaService mediaService;
        private readonly SyncFileService syncFileService;
        private readonly ILogger<SyncMediaFileService> logger;
        private readonly SyncValueMapperCollection syncMappers;

        /// <summary>
        /// The constructor sets this to true. While it is true, exported files get GUID names and
        /// an entry in the folder's _names.json.
        /// </summary>
        private bool GenerateSafeMediaNames;
        /// <summary>
        /// Only RestoreMediaFile takes this lock, so restores write media content one at a time.
        /// </summary>
        private object _writelock = new object();

        private const string s_DefaultMediaPath = "/media";
        /// <summary>
        /// The configured media path with tildes trimmed, for example "~/media" becomes "/media".
        /// It is compared against s_DefaultMediaPath to decide whether paths need remapping.
        /// </summary>
        private string _mediaPath;

        public SyncMediaFileService(
            IMediaService mediaService,
            SyncFileService syncFileService,
            SyncValueMapperCollection syncMappers,
            ILogger<SyncMediaFileService> logger,
            uSyncConfigService configService,
            IOptionsMonitor<GlobalSettings> globalSettings,
            IEntityService entityService)
        {
            this.mediaService = mediaService;
            this.syncFileService = syncFileService;
            this.logger = logger;

            _mediaPath = globalSettings.CurrentValue.UmbracoMediaPath.Trim('~');
            // Keeps _mediaPath current when the global settings are reloaded at runtime.
            globalSettings.OnChange(x =>
            {
                _mediaPath = x.UmbracoMediaPath.Trim('~');
            });
            this.syncMappers = syncMappers;

            GenerateSafeMediaNames = true;
            _entityService = entityService;
        }

        /// <summary>
        /// Wraps the key of each media entity in a GuidUdi with entity type "media".
        /// </summary>
        public IEnumerable<Udi> GetAllMedia()
            => _entityService.GetAll(UmbracoObjectTypes.Media).Select(x => new GuidUdi("media", x.Key));

        public void CopyMediaFile(Udi udi, string folder)
        {
            // Only "media" and "media-file" Udis are handled; any other entity type is ignored
            // without logging.
            if (udi.EntityType == "media")
            {
                var item = GetMediaItem(udi);
                if (item != null)
                {
                    CopyMediaFile(item, folder);
                }
                else
                {
                    logger.LogWarning("Media item with {Udi} cannot be found to copy", udi);
                }
            }
            else if (udi.EntityType == "media-file")
            {
                // special easy case where the string value is from the 
                // damb grid or blog list.
                if (udi is StringUdi stringUdi)
                {
                    // For a StringUdi, the Id is taken as a file path and passed to the string
                    // overload.
                    CopyMediaFile(stringUdi.Id, folder);
                }
                else
                {
                    logger.LogWarning("Cannot copy media from udi {udi} wrong type", udi);
                }
            }
        }

        public void CopyMediaFile(Guid key, string folder)
        {
            var item = GetMediaItem(key);
            if (item != null)
            {
                CopyMediaFile(item, folder);
            }
            else
            {
                logger.LogWarning("Media item with {Key} cannot be found to copy", key);
            }
        }
        

        public void CopyMediaFile(IMedia item, string folder)
        {
            logger.LogDebug("CopyMediaFile: {Id} {folder}", item.Id, folder);

            // The using declaration disposes the stream when the method ends; a null stream is
            // allowed and is skipped.
            var (source, sourceStream) = GetMediaFileStream(item);
            using var _ = sourceStream;

            if (sourceStream != null)
            {
                // Here, source is the export-mapped path from GetExportPath, not the raw property
                // value.
                string safe = GenerateSafeMediaNames ? GetSafeMediaName(source) : source;
                
                // The folder is joined by plain concatenation, so the caller must pass it with a
                // trailing separator.
                string file = folder + safe;

                syncFileService.SaveFile(file, sourceStream);

                if (GenerateSafeMediaNames)
                {
                    // Records the GUID name against the generic path so that import can recover
                    // the original location.
                    SaveSafeMediaName(folder, source, safe);
                }
            }
            else
            {
                logger.LogWarning("No media file stream to copy Media Id {Id}", item.Id);
            }

        }

        public void CopyMediaFile(string source, string folder)
        {
            if ( !string.IsNullOrWhiteSpace(source))
            {
                // Media service paths start with "/", so "media/abc/x.jpg" becomes
                // "/media/abc/x.jpg".
                string fixedSource = source.EnsureStartsWith("/");

                using var sourceStream = mediaService.GetMediaFileContentStream(fixedSource);
                if (sourceStream != null)
                {
                    // Without safe names, slashes become the OS separator. On Windows,
                    // "/media/abc/x.jpg" is saved as "\media\abc\x.jpg" under the folder.
                    string safe = GenerateSafeMediaNames ? GetSafeMediaName(fixedSource) : fixedSource.Replace('/', Path.DirectorySeparatorChar);

                    string file = folder + safe;

                    syncFileService.SaveFile(file, sourceStream);

                    if (GenerateSafeMediaNames)
                    {
                        SaveSafeMediaName(folder, fixedSource, safe);
                    }
                }
                else
                {
                    logger.LogWarning("No media file stream to copy Media {source}", source);
                }
            }
        }

        /// <summary>
        /// Only a GuidUdi can be resolved; any other Udi yields null and a debug log.
        /// </summary>
        private IMedia? GetMediaItem(Umbraco.Cms.Core.Udi udi)
        {
            if (udi is GuidUdi guidUdi)
            {
                return GetMediaItem(guidUdi.Guid);
            }

            // we cannot get items by string id here - they potentially not up
            // getting unique. 
            
            logger.LogDebug($"Failed to get Media by Udi: {udi}");

            return null;
        }

        private IMedia? GetMediaItem(Guid guid)
            => mediaService.GetById(guid);

        /// <summary>
        /// Returns the export path and an open stream, or an empty string and null when there is no
        /// umbracoFile property or its value is blank. The caller owns and disposes the stream.
        /// </summary>
        private (string source, Stream? stream) GetMediaFileStream(IMedia item)
        {
            if (!item.HasProperty(Constants.Conventions.Media.File))
            {
                logger.LogDebug("GetMediaFileStream : Media item {id} - {name} has no umbracoFile property", item.Id, item.Name);
                return (string.Empty, null);
            }

            var umbracoFile = item.GetValue<string>(Constants.Conventions.Media.File);
            // The umbracoFile value may be a plain path or image cropper JSON; GetMediaFilePath
            // reduces both to a path.
            string propValue = GetMediaFilePath(umbracoFile);

            if (string.IsNullOrWhiteSpace(propValue)) return (string.Empty, null);

            // The returned name comes from the export mappers, while the stream is opened from the
            // raw property path.
            return (GetExportPath(umbracoFile), mediaService.GetMediaFileContentStream(propValue));
        }


        public void GetFromMedia(string root, string file, string targetFolder)
        {
            // Subtracting root.Length strips the sync root prefix when no _names.json entry
            // exists.
            string relativePath = GetOrginalMediaName(file, root.Length);

            // Refuses any path that could climb out of the media folder before anything is read.
            if (HasParentSegment(relativePath))
            {
                logger.LogWarning("Media path {path} is outside the media folder", relativePath);
                return;
            }
            
            CopyMediaFile(relativePath, targetFolder);
        }

        public void RestoreMediaFile(string root, string file)
        {
            lock (_writelock)
            {

                logger.LogDebug("RestoreMediaFile: {root}, {file}", root, file);

                // A sync file that does not exist is skipped without logging.
                if (!syncFileService.FileExists(file))
                    return;

                string relativePath = GetOrginalMediaName(file, root.Length);
                // Chain: GUID name to original generic path, then through the import mappers, then
                // from "/media" to the local media path.
                string mediaPath = GetLocalMediaPath(GetImportPath(relativePath));

                if (string.IsNullOrWhiteSpace(mediaPath) || HasParentSegment(mediaPath))
                {
                    logger.LogWarning("Media path {path} is outside the media folder", mediaPath);
                    return;
                }

                using (var sourceStream = syncFileService.OpenRead(file))
                {
                    if (sourceStream is null) return;

                    try
                    {
                        // A failed write is logged and swallowed, so one bad file does not stop
                        // the rest of a restore.
                        mediaService.SetMediaFileContent(mediaPath, sourceStream);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWarning(ex, "Failed to save media file {path}", mediaPath);
                    }

                    sourceStream.Close();
                }

            }
        }

        /// <summary>
        /// Backslashes are normalised first and segments are trimmed, so "media\..\x" and "a/ ..
        /// /b" both count.
        /// </summary>
        private static bool HasParentSegment(string path)
            => path.Replace('\\', '/').Split('/').Any(x => x.Trim() == "..");

        /// <summary>
        ///  make a media path as it would be in a generic system
        /// </summary>
        private string GetGenericMediaPath(string source)
        {
            // Paths are stored under "/media" in the sync folder so a site with a different media
            // path can restore them; only the leading match is swapped.
            if (source.StartsWith(_mediaPath) && !s_DefaultMediaPath.Equals(_mediaPath))
                return s_DefaultMediaPath + source[_mediaPath.Length..];

            return source;
        }

        /// <summary>
        ///  make a media file as it would be in the local system
        /// </summary>
        private string GetLocalMediaPath(string source)
        {
            // For example, with _mediaPath "/files", "/media/abc/x.jpg" becomes
            // "/files/abc/x.jpg". When the site already uses "/media", the path is returned
            // unchanged.
            if (source.StartsWith(s_DefaultMediaPath) && !s_DefaultMediaPath.Equals(_mediaPath))
                return _mediaPath + source[s_DefaultMediaPath.Length..];

            return source;
        }

        /// <summary>
        /// Keeps the generic folder and the extension but replaces the file name with 32 hex
        /// digits. Because the GUID is new on each call, re-exporting the same file produces a new
        /// name and a new map entry.
        /// </summary>
        private string GetSafeMediaName(string source)
        {
            var generic = GetGenericMediaPath(source);

            var folder = Path.GetDirectoryName(generic);
            var file = Path.GetFileName(generic);

            return Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(file));
        }

        private void SaveSafeMediaName(string folder, string source, string safeName)
        {
            var generic = GetGenericMediaPath(source);

            // The name map sits in the exported copy of the file's generic folder, one _names.json
            // per folder.
            string nameFile = folder + Path.Combine(Path.GetDirectoryName(generic), "_names.json");

            var content = GetSafeNamesForFolder(nameFile);

            // The key is lowercased, and lookups in GetOrginalMediaName lowercase too, so matching
            // ignores case.
            var safeFile = Path.GetFileName(safeName).ToLower();

            // An existing key is overwritten rather than duplicated.
            content[safeFile] = generic;

            syncFileService.SaveFile(nameFile, JsonConvert.SerializeObject(content));
        }

        /// <summary>
        /// An empty dictionary is returned when the file is missing, empty, not JSON or unreadable;
        /// read errors are logged, not thrown.
        /// </summary>
        private Dictionary<string, string> GetSafeNamesForFolder(string nameFile)
        {
            try
            {
                if (syncFileService.FileExists(nameFile))
                {
                    var content = syncFileService.LoadContent(nameFile);
                    if (!string.IsNullOrWhiteSpace(content) && content.DetectIsJson())
                    {
                        return JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                    }
                }
            }
            catch { logger.LogWarning("Failed to load the safe media file name file {nameFile}", nameFile); }

            return new Dictionary<string, string>();
        }

        private string GetOrginalMediaName(string file, int rootLength)
        {
            // Looks for _names.json beside the sync file itself, which is where SaveSafeMediaName
            // writes it.
            string nameFile = Path.Combine(Path.GetDirectoryName(file), "_names.json");

            var content = GetSafeNamesForFolder(nameFile);


            string safeFile = Path.GetFileName(file).ToLower();

            // With no map entry, the path relative to the root is used with forward slashes, for
            // example "\media\abc\x.jpg" becomes "/media/abc/x.jpg".
            if (content.ContainsKey(safeFile))
                return content[safeFile];

            // get the uri version of the safe file name (this assuming umbraco format safe name)
            return file.Substring(rootLength).Replace("\\", "/");
        }

        /// <summary>
        /// Runs the value through the image cropper export mapper before extracting the file path.
        /// </summary>
        private string GetExportPath(string value)
            => GetMediaFilePath(syncMappers.GetExportValue(value, Constants.PropertyEditors.Aliases.ImageCropper));

        /// <summary>
        /// Runs the value through the image cropper import mapper and reduces the result to a file
        /// path.
        /// </summary>
        private string GetImportPath(string value)
            => GetMediaFilePath(syncMappers.GetImportValue(value, Constants.PropertyEditors.Aliases.ImageCropper).ToString());

        /// <summary>
        ///  returns the media file path taking account of media in crop properties 
        /// </summary>
        private string GetMediaFilePath(string value)
        {
            // A JSON value is treated as an image cropper value and its Src is used. Invariant
            // culture and decimal float parsing keep the crop numbers from depending on the server
            // locale.
            if (value.DetectIsJson())
            {
                // its a crop
                var crop = JsonConvert.DeserializeObject<Umbraco.Cms.Core.PropertyEditors.ValueConverters.ImageCropperValue>(value,
                    new JsonSerializerSettings()
                    {
                        Culture = System.Globalization.CultureInfo.InvariantCulture,
                        FloatParseHandling = FloatParseHandling.Decimal
                    });

                logger.LogDebug("file path from crop: {path}", crop.Src);

                return crop.Src;
            }

            // regular file
            logger.LogDebug("file path from property: {path}", value);
            return value;
        }
    }
}
