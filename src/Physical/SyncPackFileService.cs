/*
 * Manages sync pack working folders on disk. It creates uniquely named folders, hashes site files
 * into an XML manifest, and compares that manifest with the local site to find changed paths. It
 * copies files in and out, zips and unzips folders, and stores per-pack item lists (actions,
 * dependencies, media keys and so on) as JSON beside the pack. A sending side typically calls
 * MakePackFolder, GetFileHashes, SaveFilesToPackFolder and ZipFolder; a receiving side calls
 * UnpackStream or UnpackExport, CalculateFileChangesFromHashFile, RestoreFiles and
 * RenameAssemblyRefs. The folder path is the shared state, because every Save/Load pair reads and
 * writes files or cache keys derived from it.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using uSync.BackOffice;
using uSync.BackOffice.Services;
using uSync.BackOffice.Syncronization;
using uSync.Core;
using uSync.Core.Sync;

using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Extensions;
using Umbraco.Cms.Core.Logging;
using Umbraco.Cms.Core.Sync;
using Umbraco.Extensions;

namespace uSync.Expansions.Core.Physical;

/// <summary>
///  Functions to help manage (save, reassemble) pack files.
/// </summary>
public class SyncPackFileService
{
    /// <summary>
    /// Names of the JSON list files kept inside a pack folder; each starts with an underscore, so
    /// RemoveProcessFiles (pattern "_*.*") clears them after an operation.
    /// </summary>
    public const string s_mediaItemsConfig = "_mediaItems.config";

    public const string s_mediaKeysConfig = "_media.config";

    public const string s_inlineMediaConfig = "_inline.config";

    public const string s_actionsConfig = "_actions.config";

    public const string s_dependenciesConfig = "_dependencies.config";

    public const string s_itemsConfig = "_items.config";

    private readonly IProfilingLogger _profilingLogger;
    private readonly IServerRoleAccessor _serverRoleAccessor;
    private readonly ILogger<SyncPackFileService> _logger;
    private readonly SyncFileService _syncFileService;

    /// <summary>
    /// Absolute content root: the default base for manifest paths, the place RestoreFiles writes
    /// to, and the prefix GetWebsiteFileNames slices off absolute paths.
    /// </summary>
    private readonly string _siteRoot;
    private readonly IAppPolicyCache _cache;

    /// <summary>
    /// Chooses where the Save/Load pairs keep their lists: JSON files in the pack folder when
    /// false, the runtime cache when true; the constructor sets it to false.
    /// </summary>
    private readonly bool _useAppCache = false;

    /// <summary>
    /// Written into every hash manifest so the receiving side can tell whether the sending site's
    /// entry assembly name differs from its own.
    /// </summary>
    private readonly string _siteAssemblyName;

    /// <summary>
    /// Creates new instance of the Sync pack file service
    /// </summary>
    public SyncPackFileService(
        IHostEnvironment hostingEnvironment,
        IServerRoleAccessor serverRoleAccessor,
        AppCaches appCaches,
        ILogger<SyncPackFileService> logger,
        SyncFileService syncFileService,
        IProfilingLogger profilingLogger)
    {
        _serverRoleAccessor = serverRoleAccessor;
        _logger = logger;
        _profilingLogger = profilingLogger;

        _syncFileService = syncFileService;

        _cache = appCaches.RuntimeCache;
        _useAppCache = false;

        _siteRoot = hostingEnvironment.MapPathContentRoot("/");
        _siteAssemblyName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
    }

    /// <summary>
    ///  Creates a new temporary folder for files
    /// </summary>
    /// <returns></returns>
    public string MakeTempFolder(string root)
    {
        // Each call uses a fresh Guid, so the folder name differs between calls under the same
        // root.
        return MakePackFolder(root, Guid.NewGuid());
    }

    /// <summary>
    ///  Makes sure a pack folder has finished arriving
    /// </summary>
    public void EnsurePackFolder(string folder)
    {
        // Throws rather than returning, so callers can assume the folder exists after this
        // returns; the short message carries the parent and folder names, and the full path goes
        // in the inner exception.
        if (!_syncFileService.DirectoryExists(folder))
        {
            _logger.LogError("Missing pack folder, {folder} this may be a load balancing issue?", folder);

            // For a folder such as /data/packs/ab12cd34 this yields "packs" + separator +
            // "ab12cd34", the last two path segments.
            var shortFolder = $"{Path.GetFileName(Path.GetDirectoryName(folder))}{Path.DirectorySeparatorChar}{Path.GetFileName(folder)}";
            var shortMessage = "Folder : [" + shortFolder + "] does not exist when it should";
            var longMessage = "Folder " + folder + " does not exist";

            // Single and Unknown roles are treated as non-load-balanced; any other role adds the
            // hint that requests must stay on one server.
            if (_serverRoleAccessor.CurrentServerRole != ServerRole.Single && _serverRoleAccessor.CurrentServerRole != ServerRole.Unknown)
            {
                shortMessage += " and the server is running in an load balanced environment";
                longMessage += $" the server is running in the {_serverRoleAccessor.CurrentServerRole} it is important all requests go to one server, and do not change during the push/pull process";
            }
            else
            {
                longMessage += $" Server role {_serverRoleAccessor.CurrentServerRole}";
            }

            throw new DirectoryNotFoundException(shortMessage, new Exception(longMessage));
        }

    }

    /// <summary>
    /// The same id always maps to the same folder name under root; an existing folder of that name
    /// is deleted first (errors swallowed) and then recreated.
    /// </summary>
    public string MakePackFolder(string root, Guid id)
    {
        var folder = Path.Combine(root, id.ToShortKeyString(8));

        if (_syncFileService.DirectoryExists(folder))
        {
            _logger.LogWarning("Sync folder {folder} already exists. It should be unique", folder);
            SafeDeleteFolder(folder);
        }

        _syncFileService.CreateFolder(folder);
        return folder;
    }

    #region Calculate Changes

    /// <summary>
    ///  get all the site file hashes.
    /// </summary>
    public XElement GetFileHashes(string root, SyncPackRequest request, params string[] folders)
    {
        // The manifest is a "Files" element with one "folder" child per entry in folders, each
        // nesting "file" elements whose value is the content hash.
        var entries = new XElement("Files");

        int folderNumber = 0;
        foreach (var folder in folders)
        {
            folderNumber++;
            // Reports progress once per folder with a 1-based index, e.g. (1, 3), (2, 3), (3, 3)
            // for three folders.
            request.Callbacks?.Update.Invoke($"Hashing {Path.GetFileName(folder)}", folderNumber, folders.Length);

            // A blank root falls back to the site root, so manifest paths are relative to the site
            // unless the caller supplies another base.
            entries.Add(GetFolderHashes(folder, string.IsNullOrWhiteSpace(root) ? _siteRoot : root));
        }

        // helping with later using the files. they might have been minified in the 
        // pack, if the target site is a different assembly type.
        entries.Add(new XAttribute("SiteAssemblyName", _siteAssemblyName));
        return entries;
    }

    /// <summary>
    /// Builds one "folder" element recursively: files become "file" children and subfolders become
    /// nested "folder" children, mirroring the tree that GetChangesInFolderNode later walks.
    /// </summary>
    private XElement GetFolderHashes(string folder, string root)
    {
        using var duration = _profilingLogger.DebugDuration<SyncPackFileService>($"GetFolderHashes {folder}");

        var absFolder = _syncFileService.GetAbsPath(folder);

        var folderInfo = new XElement("folder", new XAttribute("path", uSyncPath.GetRelativePath(root, absFolder)));

        // A missing path yields an empty folder element, so missing entries in folders produce no
        // file entries rather than an error.
        if (!_syncFileService.DirectoryExists(absFolder))
        {
            // if the folder doesn't exist - check it's a file.
            if (_syncFileService.FileExists(absFolder))
            {
                // The path may name a single file rather than a folder; that file is recorded as
                // the only entry.
                folderInfo.Add(new XElement("file",
                    new XAttribute("path", uSyncPath.GetRelativePath(root, absFolder)),
                    GetFileHash(absFolder)));
            }
            else
            {
                return folderInfo;
            }
        }


        foreach (var file in _syncFileService.GetFiles(absFolder, "*.*"))
        {
            folderInfo.Add(new XElement("file",
                new XAttribute("path", uSyncPath.GetRelativePath(root, file)),
                GetFileHash(file)));
        }

        foreach (var subfolder in _syncFileService.GetDirectories(absFolder))
        {
            // Recursion passes the same root, so nested paths stay relative to the top, not to
            // their parent folder.
            folderInfo.Add(new XElement(GetFolderHashes(subfolder, root)));
        }

        return folderInfo;
    }

    private string GetFileHash(string file, string assemblyName = "")
    {
        if (!_syncFileService.FileExists(file)) return string.Empty;

        using var stream = _syncFileService.OpenRead(file);
        if (stream == null) return string.Empty;

        using var reader = new StreamReader(stream);
        var data = reader.ReadToEnd();

        if (assemblyName != "" && ShouldReplaceUsing(file))
        {
            data = CleanFileContents(data, assemblyName);
        }

        // UTF-8 bytes of the text are hashed, so both sides must read the same text for their
        // hashes to agree.
        var bytes = Encoding.UTF8.GetBytes(data);

        // SHA1 is used where the runtime allows only FIPS algorithms, MD5 otherwise; hashes from
        // sites with different settings will never match.
        using (HashAlgorithm hasher = CryptoConfig.AllowOnlyFipsAlgorithms
            ? SHA1.Create()
            : MD5.Create())
        {
            stream.Seek(0, SeekOrigin.Begin);

            return BitConverter.ToString(hasher.ComputeHash(bytes));
        }
    }

    private static bool ShouldReplaceUsing(string fileName)
    {
        return fileName.InvariantContains("_ViewImports.cshtml");
    }

    private static string CleanFileContents(string content, string assemblyName)
    {
        var siteName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;

        return content.Replace($"@using {siteName}", $"@using {assemblyName}");
    }

    /// <summary>
    /// Prunes "file" entries whose path matches any exclude pattern; a null or empty pattern list,
    /// or one with no valid patterns after validation, leaves the manifest unchanged.
    /// </summary>
    public void CleanFileHash(XElement node, string[] excludeRegEx)
    {
        if (excludeRegEx == null || !excludeRegEx.Any())
            return;

        // take out the official ignore
        var cleaned = StringExtensions.ValidateRegEx(excludeRegEx);
        if (!cleaned.Any())
            return;

        // The //file query finds entries at any nesting depth, and ToList takes a snapshot so
        // removing elements does not disturb the iteration.
        foreach (var item in node.XPathSelectElements("//file").ToList())
        {
            var path = item.Attribute("path").ValueOrDefault(string.Empty);

            if (string.IsNullOrWhiteSpace(path))
                continue;

            if (StringExtensions.MatchesAny(path, cleaned))
            {
                item.Remove();
            }
        }
    }

    /// <summary>
    ///  Save some XML as a file in the Pack folder
    /// </summary>
    public void SaveInPack(string path, XElement node) => _syncFileService.SaveXElement(node, path);


    /// <summary>
    ///  Save/write some text as a file in the pack folder
    /// </summary>
    public void SaveInPack(string path, string content) => _syncFileService.SaveFile(path, content);



    /// <summary>
    ///  Works out *what* files changed based on a hash file
    /// </summary>
    public IEnumerable<string> CalculateFileChangesFromHashFile(SyncPackRequest request, string hashFile)
    {
        // The manifest is read from the request's pack folder; when it is absent the result is
        // empty and no tracking file is written.
        var fullName = Path.Combine(request.Folder, hashFile);

        if (!_syncFileService.FileExists(fullName)) return Enumerable.Empty<string>();

        var hashData = _syncFileService.LoadXElement(fullName);

        var changedFiles = GetChangedFiles(hashData, request.Callbacks);

        // Appends to, rather than replaces, the tracking list, so repeated calls for the same hash
        // file accumulate their changes.
        SaveRequiredFiles(request.Folder, hashFile, changedFiles);

        return changedFiles;
    }

    /// <summary>
    ///  Loads tracking file for what changed/needs adding per package.
    /// </summary>
    public void SaveRequiredFiles(string folder, string hashFile, IEnumerable<string> files)
    {
        // For hashFile "files.config" the tracking file is "_files_changes.config";
        // LoadRequiredFiles derives the same name, so the two must stay in step.
        var trackingFile = "_" + Path.GetFileNameWithoutExtension(hashFile) + "_changes.config";

        // The earlier list is merged with the new names and de-duplicated, e.g. [a, b] plus [b, c]
        // is saved as [a, b, c].
        var changedFiles = LoadRequiredFiles(folder, hashFile).ToList();
        changedFiles.AddRange(files);

        this.CachePackItems(folder, trackingFile, changedFiles.Distinct());
    }

    public IEnumerable<string> LoadRequiredFiles(string folder, string hashFile)
    {
        var trackingFile = "_" + Path.GetFileNameWithoutExtension(hashFile) + "_changes.config";

        return GetCachedPackItems<string>(folder, trackingFile);
    }

    public string GetAssemblyNameFromHashFile(SyncPackRequest request, string hashFile)
    {
        // Loads the original hash filename to get the assembly name
        var fullName = Path.Combine(request.Folder, hashFile);
        if (!_syncFileService.FileExists(fullName)) return string.Empty;
        var hashData = _syncFileService.LoadXElement(fullName);
        // Reads the attribute GetFileHashes writes; an empty string comes back when the manifest
        // or the attribute is missing.
        return hashData.Attribute("SiteAssemblyName").ValueOrDefault(string.Empty);
    }

    private IEnumerable<string> GetChangedFiles(XElement node, uSyncCallbacks callbacks)
    {
        List<string> changes = new();
        // Only the top-level folder elements are iterated here; nested ones are handled by the
        // recursion in GetChangesInFolderNode.
        var folders = node.Elements("folder").ToList();

        // An empty name (older or foreign manifests) turns off the _ViewImports rewrite during
        // hashing.
        string assemblyName = node.Attribute("SiteAssemblyName").ValueOrDefault(string.Empty);

        int folderNumber = 0;

        foreach (var folder in folders)
        {
            folderNumber++;
            callbacks?.Update.Invoke($"Checking {folderNumber}/{folders.Count}", folderNumber, folders.Count);

            changes.AddRange(GetChangesInFolderNode(folder, assemblyName));
        }

        // De-duplicated because overlapping folders in one manifest can list the same file more
        // than once.
        return changes.Distinct();
    }

    private IEnumerable<string> GetChangesInFolderNode(XElement folder, string assemblyName)
    {
        List<string> changes = new List<string>();

        foreach (var file in folder.Elements("file"))
        {
            // Leading slashes are trimmed so the path resolves relative to the local site via
            // MakeAppPath.
            var relativeFile = file.Attribute("path").ValueOrDefault(string.Empty).TrimStart('\\', '/');
            if (string.IsNullOrWhiteSpace(relativeFile))
                continue;

            var fileHash = GetFileHash(uSyncPath.MakeAppPath(relativeFile), assemblyName);

            // Any mismatch counts as a change, including a file missing locally, whose hash is the
            // empty string.
            if (file.ValueOrDefault(string.Empty) != fileHash)
            {
                changes.Add(relativeFile);
            }
        }

        foreach (var subFolder in folder.Elements("folder"))
        {
            changes.AddRange(GetChangesInFolderNode(subFolder, assemblyName));
        }

        return changes;
    }

    /// <summary>
    ///  Calculate what files were changed on the target side
    /// </summary>
    public IEnumerable<string> CalculateChangedFiles(string folder, IList<string> allowedFolders)
    {
        using var duration = _profilingLogger.DebugDuration<SyncPackFileService>($"CalculateChangedFiles {folder}");

        var absFolder = _syncFileService.GetAbsPath(folder);

        if (!_syncFileService.DirectoryExists(absFolder)) return Enumerable.Empty<string>();

        var folders = _syncFileService.GetDirectories(absFolder);

        var changed = new List<string>();

        foreach (var sitefolderPath in folders)
        {
            var relativeRoot = uSyncPath.GetRelativePath(absFolder, sitefolderPath);

            // relativeRoot is now the root of a new folder compared to the uSync provided changes.
            if (allowedFolders.Any(x => relativeRoot.InvariantStartsWith(x)))
            {
                // absFolder is passed as root so every nested file maps back to the same relative
                // location under the site root.
                changed.AddRange(CalculateChangedFiles(sitefolderPath, absFolder));
            }
        }

        return changed;
    }


    /// <summary>
    ///  Calculate what files differ between site and packfolder.
    /// </summary>
    private IEnumerable<string> CalculateChangedFiles(string folder, string root)
    {
        List<string> changedFiles = new();

        foreach (var file in _syncFileService.GetFiles(folder, "*.*"))
        {
            var absFile = _syncFileService.GetAbsPath(file);

            // get the file in the same location on the site.
            var compareTo = uSyncPath.GetTargetPath(root, _siteRoot, absFile);

            if (!FilesAreEqual(compareTo, absFile))
            {
                changedFiles.Add(file);
            }
        }

        foreach (var subFolder in _syncFileService.GetDirectories(folder))
        {
            changedFiles.AddRange(CalculateChangedFiles(subFolder, root));
        }

        return changedFiles;
    }

    /// <summary>
    /// Compares full text content rather than hashes; a missing file on either side makes the pair
    /// unequal, so absent files count as changed.
    /// </summary>
    private bool FilesAreEqual(string source, string target)
    {
        if (!_syncFileService.FileExists(target)) return false;
        if (!_syncFileService.FileExists(source)) return false;

        var sourceContents = _syncFileService.LoadContent(source);
        var targetContents = _syncFileService.LoadContent(target);

        return sourceContents == targetContents;
    }

    /// <summary>
    ///  Get the media files in a pack folder, 
    ///  lists them in subfolder order so we get them in the right order.
    /// </summary>
    public IEnumerable<string> GetPackMediaFiles(string folder)
    {
        // Media files are expected under a "media" subfolder; without it the result is empty.
        var mediaFolder = Path.Combine(folder, "media");

        if (!_syncFileService.DirectoryExists(mediaFolder))
            return Enumerable.Empty<string>();

        // Searches all depths, drops *_names.json files, and sorts by full path so files from the
        // same subfolder come out together.
        return Directory.GetFiles(mediaFolder, "*.*", SearchOption.AllDirectories)
            .Where(x => !x.EndsWith("_names.json"))
            .OrderBy(x => x);
    }

    #endregion

    #region Manage Files In Folder

    /// <summary>
    ///  Get all (Abs) paths in the website root of folder (and subfolders) specified.
    /// </summary>
    public IEnumerable<string> GetWebsiteFileNames(string folder)
    {
        // Returns site-relative names by cutting off the length of the site root, e.g. root
        // "/srv/site/" and file "/srv/site/views/a.cshtml" give "views/a.cshtml"; this relies on
        // folder lying under the site root.
        var absFolder = _syncFileService.GetAbsPath(folder);

        var files = _syncFileService.GetFiles(absFolder, "*.*")
            .Select(x => x[_siteRoot.Length..].TrimStart('\\', '/'))
            .ToList();

        foreach (var subFolder in _syncFileService.GetDirectories(absFolder))
        {
            files.AddRange(GetWebsiteFileNames(subFolder));
        }

        return files;
    }

    /// <summary>
    /// Saves files into the pack folder (e.g copies from 'there to here')
    /// </summary>
    public int SaveFilesToPackFolder(string packFolder, IEnumerable<string> filenames)
    {
        // Each name is resolved against the site and copied to the same relative path inside
        // packFolder; names with no file on the site are skipped silently.
        foreach (var file in filenames)
        {
            // this will throw IO Exceptions of the files will be located in the packFolder.
            CopyFile(file, packFolder);
        }

        // Returns the number of names supplied, which includes any skipped because their file was
        // missing.
        return filenames.Count();
    }

    /// <summary>
    /// Copies recursively, recreating each subfolder under the target; the total includes files in
    /// subfolders and is 0 when the source folder is missing.
    /// </summary>
    public int CopyFolder(string sourceFolder, string targetFolder)
    {
        var source = _syncFileService.GetAbsPath(sourceFolder);
        var target = _syncFileService.GetAbsPath(targetFolder);

        if (!_syncFileService.DirectoryExists(source))
        {
            return 0;
        }

        _syncFileService.CreateFolder(target);

        var fileCount = 0;
        foreach (var file in _syncFileService.GetFiles(source, "*.*"))
        {
            CopyFile(file, target);
            fileCount++;
        }

        foreach (var subFolder in _syncFileService.GetDirectories(source))
        {
            fileCount += CopyFolder(subFolder, Path.Combine(target, Path.GetFileName(subFolder)));
        }

        return fileCount;
    }

    #endregion

    #region Replacing uSync Files Service

    /// <summary>
    ///  Save the list of items Udi that are media items.
    /// </summary>
    public void SaveMediaItems(string folder, IEnumerable<Umbraco.Cms.Core.Udi> items)
        => CachePackItems(folder, s_mediaItemsConfig, items);

    /// <summary>
    ///  Get the list of items Udi that are media items
    /// </summary>
    public IEnumerable<Umbraco.Cms.Core.Udi> LoadMediaItems(string folder)
        => GetCachedPackItems<Umbraco.Cms.Core.Udi>(folder, s_mediaItemsConfig);


    /// <summary>
    ///  Loads the file containing all the media keys
    /// </summary>
    public IEnumerable<Guid> LoadMediaKeys(string folder)
        => GetCachedPackItems<Guid>(folder, s_mediaKeysConfig);

    /// <summary>
    ///  Save a list of media keys.
    /// </summary>
    public void SaveMediaKeys(string folder, IEnumerable<Guid> keys)
        => CachePackItems(folder, s_mediaKeysConfig, keys);


    /// <summary>
    ///  Load the inline media files
    /// </summary>
    public IEnumerable<string> LoadInlineMediaFiles(string folder)
        => GetCachedPackItems<string>(folder, s_inlineMediaConfig);

    /// <summary>
    /// Overwrites the whole inline media list; Save methods replace rather than append.
    /// </summary>
    public void SaveInlineMediaFiles(string folder, IEnumerable<string> files)
        => CachePackItems(folder, s_inlineMediaConfig, files);


    /// <summary>
    ///  Ordered nodes
    /// </summary>
    public IEnumerable<OrderedNodeInfo> LoadOrderedNodes(string folder, string name, string method)
        => GetCachedPackItems<OrderedNodeInfo>(folder, $"_nodes_{method}_{name}.config");

    /// <summary>
    /// File name example: method "import" and name "content" give "_nodes_import_content.config",
    /// which LoadOrderedNodes must build identically.
    /// </summary>
    public void SaveOrderedNodes(string folder, string name, string method, IEnumerable<OrderedNodeInfo> nodes)
        => CachePackItems(folder, $"_nodes_{method}_{name}.config", nodes);


    /// <summary>
    ///  Load the actions used by this pack
    /// </summary>
    public IEnumerable<uSyncAction> LoadActions(string folder)
        => GetCachedPackItems<uSyncAction>(folder, s_actionsConfig);

    public void SaveActions(string folder, IEnumerable<uSyncAction> actions)
        => CachePackItems(folder, s_actionsConfig, actions);

    /// <summary>
    /// Removes the actions list so that a following LoadActions returns an empty sequence.
    /// </summary>
    public void CleanActions(string folder)
        => CacheRemoveAll(folder, s_actionsConfig);

    /// <summary>
    ///  Get a list of dependencies that should be imported. 
    /// </summary>
    public IEnumerable<uSync.Core.Dependency.uSyncDependency> LoadDependencies(string folder)
        => GetCachedPackItems<uSync.Core.Dependency.uSyncDependency>(folder, s_dependenciesConfig);

    /// <summary>
    ///  saves the list of dependencies into the pack
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="dependencies"></param>
    public void SaveDependencies(string folder, IEnumerable<uSync.Core.Dependency.uSyncDependency> dependencies)
        => CachePackItems(folder, s_dependenciesConfig, dependencies);


    /// <summary>
    /// Reads back whatever SaveSyncItems last wrote to _items.config, or an empty sequence.
    /// </summary>
    public IEnumerable<SyncItem> LoadSyncItems(string folder)
        => GetCachedPackItems<SyncItem>(folder, s_itemsConfig);

    public void SaveSyncItems(string folder, IEnumerable<SyncItem> items)
        => CachePackItems(folder, s_itemsConfig, items);

    #endregion

    #region Cache

    /// <summary>
    ///  Load an object from cache or file 
    /// </summary>
    private IEnumerable<TObject> GetCachedPackItems<TObject>(string folder, string file)
    {
        // File mode: the list lives at folder/file as JSON; a missing file yields an empty
        // sequence, not null.
        if (!_useAppCache)
        {
            var fileName = Path.Combine(folder, file);

            if (_syncFileService.FileExists(fileName))
            {
                // The JSON was written by CachePackItems with Newtonsoft, so TObject must
                // round-trip through its default serialization.
                return JsonConvert.DeserializeObject<IEnumerable<TObject>>(_syncFileService.LoadContent(fileName));
            }
        }
        else
        {
            // Cache keys use only the last folder segment, e.g. "/x/packs/ab12cd34/" with
            // "_items.config" gives "ab12cd34__items.config"; TrimEnd keeps a trailing separator
            // from producing an empty name.
            var cacheName = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)) + "_" + file;
            var updates = _cache.GetCacheItem<IEnumerable<TObject>>(cacheName);
            if (updates != null) return updates;
        }

        return Enumerable.Empty<TObject>();
    }

    /// <summary>
    ///  cache some items ready for later inclusion in a .pack
    /// </summary>
    private void CachePackItems<TObject>(string folder, string file, IEnumerable<TObject> items)
    {
        // File mode rewrites the whole file, creating any missing parent folders first so a fresh
        // pack folder works.
        if (!_useAppCache)
        {
            // write it!
            var fileName = Path.Combine(folder, file);
            _syncFileService.CreateFoldersForFile(fileName);
            var json = JsonConvert.SerializeObject(items);
            _syncFileService.SaveFile(fileName, json);
            return;
        }

        var cacheName = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)) + "_" + file;

        // Cache mode keeps the sequence itself for 12 hours under the same key that
        // GetCachedPackItems builds.
        _cache.InsertCacheItem(cacheName, () => items, TimeSpan.FromHours(12));
    }

    /// <summary>
    /// Mirrors the key scheme of the other cache helpers so a cleared list reads back empty.
    /// </summary>
    private void CacheRemoveAll(string folder, string file)
    {
        if (!_useAppCache)
        {
            var fileName = Path.Combine(folder, file);
            _syncFileService.DeleteFile(fileName);
            return;
        }

        var cacheName = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)) + "_" + file;

        _cache.ClearByKey(cacheName);
    }

    #endregion

    #region Zipping and Packing

    /// <summary>
    /// Copies a file into the Admin/uSync/Export folder and preserves file path
    /// </summary>
    public void CopyFile(string source, string folder)
    {
        // Keeps the relative layout, e.g. source "views/home.cshtml" and folder "/tmp/pack" give
        // "/tmp/pack/views/home.cshtml"; the source is resolved against the site and skipped if it
        // does not exist.
        var target = Path.Combine(folder, source.TrimStart('\\', '/'));
        var path = _syncFileService.GetAbsPath(uSyncPath.MakeAppPath(source));
        if (_syncFileService.FileExists(path))
        {
            _syncFileService.CopyFile(path, target);
        }
    }

    /// <summary>
    /// Create a zip stream from the specified folder
    /// </summary>
    public MemoryStream ZipFolder(string exportFolder, bool cleanFolder = true)
    {
        // Returns null when the folder is missing, so callers must check before reading; otherwise
        // the stream holds every file at any depth.
        using var duration = _profilingLogger.DebugDuration<SyncPackFileService>($"ZipFolder {exportFolder} {cleanFolder}");

        var fullPath = _syncFileService.GetAbsPath(exportFolder);

        if (!Directory.Exists(fullPath))
        {
            _logger.LogWarning("Cannot find folder to zip: {fullPath}", fullPath);
            return null; // single file pack folder don't have a pack folder
        }

        var dirInfo = new DirectoryInfo(fullPath);
        var files = dirInfo.GetFiles("*.*", SearchOption.AllDirectories).ToList();

        _logger.LogDebug("ZipFolder: {folder} [{fileCount} files]", fullPath, files.Count);

        var output = new MemoryStream();
        // leaveOpen is true so disposing the archive writes the zip's central directory without
        // closing the MemoryStream that is returned.
        using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
        {
            foreach (var file in files)
            {
                var relativeFileName = uSyncPath.GetRelativePath(fullPath, file.FullName);

                // Entry names always use '/', so archives built on Windows unpack with the right
                // layout elsewhere.
                if (Path.DirectorySeparatorChar != '/')
                {
                    // normalize separators
                    relativeFileName = relativeFileName.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }


                archive.CreateEntryFromFile(file.FullName, relativeFileName);
            }
        }

        // clear the pack folder on export.
        if (cleanFolder)
            SafeDeleteFolder(exportFolder);

        // Rewound so the caller reads the archive from its first byte.
        output.Seek(0, SeekOrigin.Begin);

        return output;
    }

    public void DeletePackFolder(string folder)
    {
        var packFolder = _syncFileService.GetAbsPath(folder);

        if (Directory.Exists(packFolder))
            SafeDeleteFolder(packFolder);
    }

    /// <summary>
    /// Deletes recursively and swallows every exception, so a locked folder leaves no trace beyond
    /// the debug log.
    /// </summary>
    private void SafeDeleteFolder(string folder)
    {
        _logger.LogDebug("Clean: {folder}", folder);

        try
        {
            Directory.Delete(folder, true);
        }
        catch { }
    }

    /// <summary>
    /// Unzips a .pack or .usync file
    /// </summary>
    public string UnpackExport(string zipFile)
    {
        // route into the Drive (uSync/Admin/Export)
        var fullPath = _syncFileService.GetAbsPath(zipFile);
        // Extracts next to the zip file itself and deletes the zip afterwards.
        var target = Path.GetDirectoryName(fullPath);
        return UnpackExport(fullPath, target, true);
    }

    public string UnpackExport(string zipFile, string target, bool delete)
    {
        _logger.LogDebug("Unpack Export: {file}", zipFile);

        // route into the Drive (uSync/Admin/Export)
        var fullPath = _syncFileService.GetAbsPath(zipFile);

        // A missing zip extracts nothing, yet the target path is still returned.
        if (File.Exists(fullPath))
        {
            SafeUnzip(fullPath, target);

            if (delete)
            {
                // delete the pack after we're done ? yes.
                SafeDeleteFile(fullPath);
            }
        }

        return target;
    }

    /// <summary>
    /// Writes the stream to file (replacing any existing one), extracts it into that file's folder,
    /// then deletes the file; the rewind matters if the caller has already read the stream.
    /// </summary>
    public string UnpackStream(string file, Stream stream)
    {
        if (_syncFileService.FileExists(file))
        {
            _syncFileService.DeleteFile(file);
        }

        stream.Seek(0, SeekOrigin.Begin);
        _syncFileService.SaveFile(file, stream);

        var folder = Path.GetDirectoryName(file);
        SafeUnzip(file, folder);

        SafeDeleteFile(file);

        return folder;
    }

    /// <summary>
    /// All failures, including a blank target, are logged as warnings and swallowed, so entries
    /// extracted before the error remain.
    /// </summary>
    private void SafeUnzip(string zipFile, string target)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(target))
                throw new InvalidDataException("Target path cannot be blank");

            using var archive = ZipFile.OpenRead(zipFile);

            _logger.LogDebug("Unzip: {file} {entries} Entries to [{target}]", zipFile, archive.Entries.Count, target);

            var targetRoot = Path.GetFullPath(target);
            // The trailing separator makes the prefix check exact: for root /tmp/pack, a resolved
            // path in /tmp/pack2 does not pass.
            var targetRootWithSeparator = targetRoot.EndsWith(Path.DirectorySeparatorChar)
                ? targetRoot
                : targetRoot + Path.DirectorySeparatorChar;

            foreach (var entry in archive.Entries)
            {
                var fileName = entry.FullName;

                // On systems whose separator is not a backslash, backslashes in entry names are
                // turned into real path separators.
                if (Path.DirectorySeparatorChar != '\\')
                {
                    // normalize separators
                    fileName = entry.FullName.Replace('\\', Path.DirectorySeparatorChar);
                }

                // Leading slashes are trimmed so rooted entry names land under the target, and
                // GetFullPath resolves ".." before the containment check below.
                string extractPath = Path.GetFullPath(Path.Combine(targetRoot, fileName.TrimStart(new char[] { '/', '\\' })));
                if (!extractPath.StartsWith(targetRootWithSeparator, StringComparison.Ordinal))
                {
                    _logger.LogWarning("Skipping zip entry {entry} as it is outside the target folder", entry.FullName);
                    continue;
                }

                _logger.LogTrace("Extracting {destination}", extractPath);

                Directory.CreateDirectory(Path.GetDirectoryName(extractPath));
                // Missing subfolders are created first and existing files are overwritten, so
                // unpacking over an earlier extraction replaces its files.
                entry.ExtractToFile(extractPath, true);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to unzip file {zipFile}", zipFile);
        }
    }

    private void SafeDeleteFile(string file)
    {
        try
        {
            File.Delete(file);
        }
        catch
        {
            // Failure is only logged, so callers continue even if the file remains.
            _logger.LogWarning("Failed to delete {file}. It might be locked or open in another app", file);
        }
    }

    /// <summary>
    /// Deletes all tracking files to ensure a pull (of .usync file) gets all items.
    /// </summary>
    public void RemoveCleanFiles(string folder)
    {
        // Searches all subfolders; with the *_clean.config files removed, the next pull processes
        // every item.
        var files = Directory.GetFiles(folder, "*_clean.config", SearchOption.AllDirectories);

        foreach (var file in files)
        {
            _syncFileService.DeleteFile(file);
        }
    }

    /// <summary>
    ///  Removes all internal config files post-operation
    /// </summary>
    public void RemoveProcessFiles(string folder)
    {
        // Matches underscore-prefixed names, which covers the constant-named lists and the
        // *_changes.config tracking files.
        var files = _syncFileService.GetFiles(folder, "_*.*");

        foreach (var file in files)
        {
            SafeDeleteFile(file);
        }

        if (_useAppCache)
        {
            var prefix = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
            // In cache mode every key for this pack starts with the folder's last segment, so this
            // prefix regex clears them all.
            _cache.ClearByRegex("^" + prefix);
        }
    }

    public void RemoveNoChangeConfigFiles(string folder, IList<uSyncAction> actions)
    {
        // Only actions reported as NoChange and carrying a file name are candidates.
        foreach (var fileName in actions.OfChangeType(uSync.Core.ChangeType.NoChange)
            .Where(x => !string.IsNullOrWhiteSpace(x.FileName))
            .Select(x => x.FileName))
        {
            // Deletes only rooted paths that start with folder, so files of unchanged items
            // outside this pack are never touched.
            if (Path.IsPathRooted(fileName) && fileName.InvariantStartsWith(folder))
            {
                _syncFileService.DeleteFile(fileName);
            }
        }
    }

    /// <summary>
    /// Works bottom-up: children are pruned first, so a parent left empty by their removal is also
    /// deleted, including folder itself.
    /// </summary>
    public void RemoveEmptyFolders(string folder)
    {
        foreach (var subFolder in _syncFileService.GetDirectories(folder))
        {
            RemoveEmptyFolders(subFolder);
        }

        if (_syncFileService.GetDirectories(folder).Count() == 0 &&
            _syncFileService.GetFiles(folder, "*.*").Count() == 0)
        {
            SafeDeleteFolder(folder);
        }
    }

    /// <summary>
    ///  Restores files from an Export folder into the site.
    /// </summary>
    public IEnumerable<string> RestoreFiles(string folder, IEnumerable<string> files)
    {
        // An iterator: nothing is compared or copied until the result is enumerated, and it runs
        // again on each enumeration.
        foreach (var file in files)
        {
            var absoluteFile = Path.Combine(folder, file);
            var compareTo = Path.Combine(_siteRoot, file);

            // Yields every name whose pack and site copies differ, counting a missing copy on
            // either side as a difference; the copy into the site happens only when the pack file
            // exists.
            if (!FilesAreEqual(absoluteFile, compareTo))
            {
                if (_syncFileService.FileExists(absoluteFile))
                    _syncFileService.CopyFile(absoluteFile, compareTo);

                yield return file;
            }
        }
    }

    /// <summary>
    ///  during import if we've restored a file from a different type of site
    ///  we might need to change the using in the ViewImports file
    /// </summary>
    public void RenameAssemblyRefs(string folder, IEnumerable<string> files, string assemblyName)
    {
        // The reverse of CleanFileContents: restored _ViewImports.cshtml files get the sender's
        // @using replaced with this site's entry assembly name, and nothing happens when the two
        // names are equal.
        var siteName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;

        if (siteName.Equals(assemblyName))
            return;

        foreach (var file in files.Where(x => x.InvariantContains("_ViewImports.cshtml")))
        {
            var absFile = Path.Combine(_siteRoot, file);
            if (_syncFileService.FileExists(absFile))
            {
                var content = _syncFileService.LoadContent(absFile);

                // Example: assemblyName Site.B on a site named Site.A turns "@using Site.B.Models"
                // back into "@using Site.A.Models".
                content = content.Replace($"@using {assemblyName}", $"@using {siteName}");

                _syncFileService.SaveFile(absFile, content);
            }
        }
    }

    #endregion
}
