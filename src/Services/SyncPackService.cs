using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Threading.Tasks;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Services;
using uSync.BackOffice.SyncHandlers;
using uSync.Core;
using uSync.Core.Dependency;
using uSync.Core.Versions;
using uSync.Expansions.Core.Cache;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Processing.Models;
using uSync.Expansions.Core.Processing.Services;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Logging;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.Membership;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Sync;
using Umbraco.Extensions;

using uSyncAction = uSync.BackOffice.uSyncAction;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using uSync.BackOffice;

namespace uSync.Expansions.Core.Services;

/// <summary>
///  pack service class, exports local content into the site folder (with cache) that can then be zipped and imported. 
/// </summary>
/// <remarks>
///  this is the inter-connect between the pack web api and the main backoffice services.
/// </remarks>
public sealed class SyncPackService
{
    private readonly SyncFileService _syncFileService;
    private readonly uSyncService _uSyncService;

    private readonly SyncMediaFileService _mediaFileService;
    private readonly SyncHandlerService _handlerService;
    private readonly SyncPackFileService _packFileService;
    private readonly ISyncProcessingService _processingService;

    private readonly string _packRoot;
    private readonly string _siteName;
    private readonly ILogger<SyncPackService> _logger;

    private readonly IProfilingLogger _profilingLogger;
    private readonly uSyncCapabilityChecker _capabilityChecker;
    private readonly IConfiguration _configuration;

    private readonly IUserService _userService;
    private readonly SyncCacheService _cacheService;

    /// <summary>
    ///  constructor for the pack service.
    /// </summary>
    public SyncPackService(
        SyncFileService syncFileService,
        SyncPackFileService syncPackFileService,
        SyncMediaFileService uSyncMediaFileService,
        uSyncService uSyncService,
        SyncHandlerService handlerService,
        IHostingEnvironment hostingEnvironment,
        IProfilingLogger profilingLogger,
        ILogger<SyncPackService> logger,
        IConfiguration configuration,
        uSyncCapabilityChecker capabilityChecker,
        SyncCacheService cacheService,
        IUserService userService,
        ISyncProcessingService processingService)
    {
        _syncFileService = syncFileService;
        _uSyncService = uSyncService;
        _mediaFileService = uSyncMediaFileService;
        _packFileService = syncPackFileService;
        _handlerService = handlerService;
        _profilingLogger = profilingLogger;
        _logger = logger;

        // The pack root is resolved to a full path once, under the host's local temp folder, so
        // every temporary pack folder made by GetTempFolder sits below the same absolute root.
        _packRoot = Path.GetFullPath(Path.Combine(hostingEnvironment.LocalTempPath, "uSync", "pack"));
        _siteName = hostingEnvironment.SiteName;

        _configuration = configuration;
        _capabilityChecker = capabilityChecker;

        _cacheService = cacheService;
        _userService = userService;
        _processingService = processingService;
    }

    /// <summary>
    ///  Export pack, exports a folder per handler. (including the root folder) 
    /// </summary>
    /// <remarks>
    ///  we export one handler per page, so in a 'big' site we return results as we 
    ///  export rather than waiting for all files to be processed.
    /// </remarks>
    public SyncPackResponse Export(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(Export), request))
        {
            var actions = new List<uSyncAction>();

            // get the folder were gonna export to. 
            var folder = uSyncPath.SyncPackuSyncFolder(request.Folder);

            // get the handlers we are going to export (based on the requests paging) 
            var handlers = _handlerService.GetHandlers(request.HandlerSet, request.HandlerGroup, HandlerActions.Export).ToList();

            // get the total number of handlers here (remember count is sometimes a function, so cache the count
            // don't call count more than once.
            var total = handlers.Count;

            _logger.LogDebug("Export {total} Handlers - {pageNumber}", total, request.PageNumber);
            // PageNumber picks a handler, not a page of items: each request exports one whole
            // handler. A page number at or past the handler count exports nothing but still
            // returns a response.
            if (request.PageNumber < total)
            {
                var handlerConfigPair = handlers[request.PageNumber];
                // A whole handler is exported in one request, so its progress spans the full 0 to
                // 100 range.
                var options = GetImportOptions(request, 0, 100);
                options.Folders = [folder];

                var exportActions = _uSyncService.ExportHandler(handlerConfigPair.Handler.Alias, options);
                actions.AddRange(exportActions);
            }

            // With 5 handlers, page 4 is the last: (4 + 1) >= 5 marks paging complete.
            var pagingComplete = (request.PageNumber + 1) >= total;
            return SyncPackResponseHelper.Succeed(actions, total, pagingComplete);
        }
    }

    /// <summary>
    ///  export all the items, and add the file changes. 
    /// </summary>
    public SyncPackResponse ExportItems(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ExportItems), request))
        {
            var actions = new List<uSyncAction>();
            var dependencies = _packFileService.LoadDependencies(request.Folder).ToList();

            // Fails only when there are no dependencies and no files are wanted. With files but no
            // dependencies it still succeeds, with an empty page.
            if (dependencies.Count == 0 && !request.Options.IncludeAnyFiles())
            {
                return SyncPackResponseHelper.Fail("There is nothing to export");
            }

            // get the export folder
            var folder = uSyncPath.SyncPackuSyncFolder(request.Folder);

            var total = dependencies.Count;
            // Absolute position of the first item on this page, used for progress. For example,
            // page 2 with a page size of 50 starts at item 100.
            var currentIndex = request.PageNumber * request.PageSize;
            var items = dependencies.GetPage(request.PageNumber, request.PageSize);

            for (int idx = 0; idx < items.Count; idx++)
            {
                request.SendUpdate($"Exporting {items[idx].Name}", currentIndex + idx, total);
                actions.AddRange(
                    ExportItem(items[idx], folder, request.HandlerSet, request.Options));
            }

            var pagingFinished = request.IsPagingComplete(total);
            return SyncPackResponseHelper.Succeed(actions, total, pagingFinished);
        }
    }

    private IEnumerable<uSyncAction> ExportItem(uSyncDependency dependency, string folder, string handlerSet, SyncPackOptions options)
    {
        var found = _handlerService.GetHandlerConfigPair(dependency.Udi, handlerSet, HandlerActions.Export);

        if (found is null) return [];

        // Works on a clone, so the flat-structure, guid-name and per-item settings below do not
        // change the handler's shared settings.
        var settings = found.Settings.Clone();
        // Flat structure with guid names makes each file name come from the item key. The cached
        // export path below builds its file name from the key in the same way.
        settings.UseFlatStructure = true;
        settings.GuidNames = true;

        // Items flagged with Content are exported with their content included.
        if (dependency.Flags.HasFlag(DependencyFlags.Content))
        {
            settings.AddSetting("IncludeContent", true);
        }

        if (dependency.Udi.IsContent())
        {
            // we need to make sure the cultures are set even if they are default.
            if (options.Cultures is not null && options.Cultures.Count > 0)
            {
                settings.Settings ??= [];
                // Cultures go to the handler as one comma-separated string, for example
                // "en-US,da-DK".
                settings.Settings["Cultures"] = string.Join(",", options.Cultures);
            }
            else
            {
                // if there are no cultures specified, we just keep the default
                settings.Settings["DefaultValues"] = "true";
            }

            // A release date is passed through only when it has a value.
            var releaseDate = options.Attributes.ValueOrDefault("releaseDate", string.Empty);
            if (!string.IsNullOrWhiteSpace(releaseDate))
            {
                settings.Settings["releaseDate"] = releaseDate;
            }
        }

        if (options.Attributes.ValueOrDefault("IgnoreSortOrder", false))
        {
            settings.Settings["IgnoreSortOrder"] = true.ToString();
        }

        var itemFolder = Path.Combine(folder, found.Handler.DefaultFolder);

        // Decided per item, so only dependencies that qualify get a clean marker written beside
        // them.
        settings.CreateClean = ShouldCreateClean(options, dependency);
        return ExportItem(found.Handler, handlerSet, dependency.Udi, itemFolder, settings);
    }

    private bool ShouldCreateClean(SyncPackOptions options, uSyncDependency dependency)
    {
        // A clean marker is wanted only when orphan removal is on and this entity type is in the
        // orphan types. Items pulled in only as linked items, and items with ancestors included,
        // are excluded.
        return
            options.RemoveOrphans &&
            options.OrphanTypes is not null &&
            dependency.Flags != DependencyFlags.IncludeLinked &&
            !dependency.Flags.Contains(DependencyFlags.IncludeAncestors) &&
            options.OrphanTypes.InvariantContains(dependency.Udi.EntityType);
    }

    private IEnumerable<uSyncAction> ExportItem(ISyncHandler handler, string handlerSet, Umbraco.Cms.Core.Udi udi, string folder, HandlerSettings settings)
    {
        // The cache is used only when no culture, release date, content or sort-order setting
        // applies. Any of these changes the exported XML, so a cached node would not match.
        if (string.IsNullOrWhiteSpace(settings.GetSetting("Cultures", string.Empty))
            && string.IsNullOrWhiteSpace(settings.GetSetting("releaseDate", string.Empty))
            && !settings.GetSetting<bool>("IncludeContent", false)
            && !settings.GetSetting<bool>("IgnoreSortOrder", false))
        {
            // only use the cache if we are not including the children or cultures. 

            var cachedStreamNode = _cacheService.GetExport(handlerSet, udi);
            if (cachedStreamNode is not null)
            {
                // The cached node is written to the same key-based file name the handler would use
                // with guid names.
                var cachedPath = Path.Combine(folder, $"{cachedStreamNode.GetKey()}.config");
                // The handler is not called on this path, so the item folder may not exist yet.
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                cachedStreamNode.Save(cachedPath);

                // The cached path has to write its own clean marker, because the handler's
                // CreateClean handling is skipped here.
                if (settings.CreateClean) MakeClean(cachedStreamNode, cachedPath);

                // One export action is reported for the cached item, so the results match a
                // handler export.
                return uSyncAction.SetAction(true, cachedStreamNode.GetAlias(), cachedStreamNode.Name.LocalName, ChangeType.Export).AsEnumerableOfOne();
            }
        }

        return handler.Export(udi, folder, settings);
    }

    private static void MakeClean(XElement node, string path)
    {
        // used to mark this node (and all its children) as a cleanable node.
        // i.e if the handler/config is set to be cleanable
        var emptyNode = node.GetKey().MakeEmpty(SyncActionType.Clean, node.GetAlias());
        // itemType records the element name of the exported node, so the clean step knows what
        // kind of item the marker belongs to.
        emptyNode.Add(new XAttribute("itemType", node.Name.LocalName));

        // The marker sits beside the item file. For example, "abc.config" gets "abc_clean.config".
        var cleanPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_clean.config");
        emptyNode.Save(cleanPath);
    }

    /// <summary>
    ///  Calculate the file hashes for the export folder.
    /// </summary>
    public SyncPackResponse GenerateFileHash(SyncPackRequest request, SyncPackFileOptions fileOptions)
    {
        using (_profilingLogger.LogRequestMethod(nameof(GenerateFileHash), request))
        {
            // With file hashing turned off this still succeeds, so the calling step moves on.
            if (!request.Options.IncludeFileHash) return SyncPackResponseHelper.Succeed(true);
            return GenerateFolderHashes(request, uSyncPath.SyncPackFileHash(request.Folder), fileOptions);
        }
    }

    /// <summary>
    ///  Calculate the file hashes for the export folder.
    /// </summary>
    public SyncPackResponse GenerateSystemFileHash(SyncPackRequest request, SyncPackFileOptions fileOptions)
    {
        using (_profilingLogger.LogRequestMethod(nameof(GenerateSystemFileHash), request))
        {
            if (!request.Options.IncludeSystemFileHash) return SyncPackResponseHelper.Succeed(true);
            return GenerateFolderHashes(request, uSyncPath.SyncPackSystemHash(request.Folder), fileOptions);
        }
    }

    private SyncPackResponse GenerateFolderHashes(SyncPackRequest request, string hashFile, SyncPackFileOptions fileOptions)
    {
        var fileHashNode = _packFileService.GetFileHashes(fileOptions.RootFolder, request, fileOptions.Folders.ToArray());

        // Exclusions are applied to the hash node only when some are given.
        if (fileOptions.Exclusions is not null && fileOptions.Exclusions.Count > 0)
        {
            _packFileService.CleanFileHash(fileHashNode, fileOptions.Exclusions.ToArray());
        }

        _packFileService.SaveInPack(hashFile, fileHashNode);
        return SyncPackResponseHelper.Succeed(true);
    }

    /// <summary>
    ///  Package the website files into the zip folder
    /// </summary>
    /// <remarks>
    ///  again just copies files to the temporary site
    ///  so they can be zipped up and imported by the customer.
    /// </remarks>
    public SyncPackResponse ExportFiles(string packFolder, SyncPackFileOptions fileOptions)
    {
        var files = new List<string>();
        foreach (var folder in fileOptions.Folders)
        {
            files.AddRange(_packFileService.GetWebsiteFileNames(folder));
        }
        // Exclusions are case-insensitive regular expressions matched against the full file name.
        // Any match removes the file.
        RemoveExclusions(files, fileOptions?.Exclusions);

        var count = _packFileService.SaveFilesToPackFolder(packFolder, files);

        // Replacements run only when at least one file was copied and some replacements are set.
        if (count > 0 && fileOptions.Replacements is not null && fileOptions.Replacements.Count > 0)
        {
            var replacements = fileOptions.Replacements
                .Select(x => x.Replace("{siteName}", _siteName))
                .ToList();

            AddReplacements(files.Select(x => Path.Combine(packFolder, x)), replacements);
        }

        return SyncPackResponseHelper.Succeed(count, true);
    }

    private static void RemoveExclusions(List<string> files, IList<string> exclusions)
    {
        if (exclusions is null || exclusions.Count == 0) return;

        files.RemoveAll(x => MatchesAny(x, exclusions));
    }

    private static bool MatchesAny(string input, IList<string> patterns)
    {
        return patterns != null && patterns.Any(x => Regex.IsMatch(input, x, RegexOptions.IgnoreCase));
    }

    private void AddReplacements(IEnumerable<string> files, IList<string> replacements)
    {
        // Only .cshtml files are rewritten. All other copied files are left as they are.
        var cshtmlFiles = files.Where(x => x.InvariantEndsWith(".cshtml"));
        foreach (var file in cshtmlFiles)
        {
            var contents = "";
            using (var reader = _syncFileService.OpenRead(file))
            using (var textReader = new StreamReader(reader))
            {
                contents = textReader.ReadToEnd();
            }

            if (!string.IsNullOrEmpty(contents))
            {
                foreach (var replacement in replacements)
                {
                    if (Regex.IsMatch(contents, replacement, RegexOptions.IgnoreCase))
                    {
                        // The replacement keeps capture group 1 and writes a literal {siteName}
                        // token after it, so each pattern needs a first group. The file is saved
                        // once for each pattern that matches, with the earlier ones kept.
                        contents = Regex.Replace(contents, replacement, "$1{siteName}", RegexOptions.IgnoreCase);
                        _syncFileService.SaveFile(file, contents);
                    }
                }
            }
        }
    }

    private void AddCleanMarkerFile(Udi udi, string filename, string itemType)
    {
        // Only guid-based udis can have a marker, because the marker node is keyed by the guid.
        // Empty file names and other udis are skipped.
        if (string.IsNullOrWhiteSpace(filename) || udi is null || udi is not GuidUdi udiId) return;

        _logger.LogDebug("Adding Clean marker for {name} {handler}", filename, itemType);

        var directory = Path.GetDirectoryName(filename);
        var name = Path.GetFileNameWithoutExtension(filename);
        // The marker is written as "<name>_clean.config" in the same directory as the item file.
        var path = Path.Combine(directory, $"{name}_clean.config");

        var node = udiId.Guid.MakeEmpty(SyncActionType.Clean, "clean " + name + " children");
        node.Add(new XAttribute("itemType", itemType));

        _packFileService.SaveInPack(path, node);
    }

    /// <summary>
    ///  export all the media files (actually writes the udis into a file) 
    /// </summary>
    public SyncPackResponse ExportAllMedia(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ExportAllMedia), request))
        {
            var udis = new List<Udi>();

            // get all the media udi's (get all on the 1st request) 
            if (request.PageNumber == 0)
            {
                udis = _mediaFileService.GetAllMedia().ToList();
                _packFileService.SaveMediaItems(request.Folder, udis);
            }

            // reload them from the file
            if (udis.Count == 0) udis = _packFileService.LoadMediaItems(request.Folder).ToList();

            // get the page worth of items
            var page = udis.GetPage(request.PageNumber, request.PageSize);

            // send updates back to the callers
            var startingIndex = request.PageNumber * request.PageSize;

            for (int i = 0; i < page.Count; i++)
            {
                // this could take a really long time (depending on 
                // the number of media items).

                ExportMediaItem(request.Folder, "name", page[i], startingIndex + i, udis.Count, request.Callbacks);
            }

            var pagingComplete = request.IsPagingComplete(udis.Count);
            return SyncPackResponseHelper.Succeed(udis.Count, pagingComplete);
        }
    }

    /// <summary>
    ///  export all the media files (actually writes the udis into a file) 
    /// </summary>
    public SyncPackResponse ExportMedia(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ExportMedia), request))
        {
            // Only dependencies whose udi has a media file are copied. The rest are handled by the
            // item export.
            var mediaItems = _packFileService.LoadDependencies(request.Folder)
                .ToList()
                .Where(x => x.Udi.HasMediaFile())
                .ToList();

            // No media means paging is complete straight away.
            if (mediaItems.Count == 0) return SyncPackResponseHelper.Succeed(0, true);

            var page = mediaItems.GetPage(request.PageNumber, request.PageSize);
            var startingIndex = request.PageNumber * request.PageSize;

            for (int i = 0; i < page.Count; i++)
            {
                // this could take a really long time (depending on 
                // the number of media items).

                ExportMediaItem(request.Folder, page[i].Name, page[i].Udi, startingIndex + i, mediaItems.Count, request.Callbacks);
            }

            var pagingComplete = request.IsPagingComplete(mediaItems.Count);
            return SyncPackResponseHelper.Succeed(mediaItems.Count, pagingComplete);
        }
    }

    private void ExportMediaItem(string folder, string name, Udi udi, int index, int total, uSyncCallbacks callbacks)
    {
        using (_profilingLogger.DebugDuration<SyncPackService>($"Exporting {name}"))
        {
            callbacks?.Update.Invoke($"Exporting {name}", index, total);
            _mediaFileService.CopyMediaFile(udi, folder);
        }
    }

    /// <summary>
    ///  clear removes the json files that hold details about the different pack
    /// </summary>
    public void RemoveProcessingFiles(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(RemoveProcessingFiles), request))
        {
            _packFileService.RemoveProcessFiles(request.Folder);
        }
    }


    /// <summary>
    ///  creates the zip file from the temporary site. 
    /// </summary>
    /// <remarks>
    ///  package zips up the folder and creates a httpStream for the final pack to be sent
    ///  to the client. 
    /// </remarks>
    public MemoryStream PackExport(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackExport), request))
        {
            // Zipping is a single step, reported as step 1 of 2.
            request.SendUpdate("Packing items", 1, 2);
            return _packFileService.ZipFolder(request.Folder, true);
        }
    }

    /// <summary>
    ///  pack up the media.
    /// </summary>
    /// <remarks>
    ///  gets the media paths from the media file.
    ///  and then packages them up for download  
    /// </remarks>
    public MemoryStream PackMedia(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackMedia), request))
        {
            var mediaKeys = GetMediaKeys(request.Folder);
            return PackMedia(request, mediaKeys);
        }
    }

    /// <summary>
    ///  pack up the media.
    /// </summary>
    /// <remarks>
    ///  gets the media paths from the media file.
    ///  and then packages them up for download  
    /// </remarks>
    public MemoryStream PackMedia(SyncPackRequest request, IEnumerable<Guid> mediaKeys)
    {
        var page = mediaKeys.GetPage(request.PageNumber, request.PageSize);

        // An empty page returns null instead of an empty zip, so callers must check for null.
        if (page.Count > 0)
        {
            // this needs to be in a unique temp folder for this user / request. 
            var tempFolder = GetTempFolder();

            // idx starts at the absolute page offset and is incremented before each update, so
            // progress is 1-based.
            var idx = request.PageNumber * request.PageSize;
            var total = mediaKeys.Count();
            foreach (var mediaKey in page)
            {
                idx++;
                request.SendUpdate($"{mediaKey}", idx, total);
                _mediaFileService.CopyMediaFile(mediaKey, tempFolder);
            }

            // Only this page's media goes into the zip, since the temp folder is new for each
            // call.
            return _packFileService.ZipFolder(tempFolder, true);
        }

        // Null means there is no media on this page.
        return null;
    }

    /// <summary>
    ///  pack up inline media. 
    /// </summary>
    /// <remarks>
    ///  see pack media above (builds temporary folder out of the pack) 
    /// </remarks>
    public MemoryStream PackInlineMedia(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackInlineMedia), request))
        {
            var mediaFiles = GetInlineMediaFiles(request.Folder);
            return PackInlineMedia(request, mediaFiles);
        }
    }

    /// <summary>
    ///  pack up inline media. 
    /// </summary>
    /// <remarks>
    ///  see pack media above (builds temporary folder out of the pack) 
    /// </remarks>
    public MemoryStream PackInlineMedia(SyncPackRequest request, IEnumerable<string> mediaFiles)
    {
        var page = mediaFiles.GetPage(request.PageNumber, request.PageSize);

        // An empty page returns null, as in PackMedia.
        if (page.Count > 0)
        {
            // this needs to be in a unique temp folder for this user / request. 
            var tempFolder = GetTempFolder();

            var idx = request.PageNumber * request.PageSize;
            var total = mediaFiles.Count();
            foreach (var mediaFile in page)
            {
                idx++;
                request.SendUpdate($"{mediaFile}", idx, total);                
                _mediaFileService.CopyMediaFile(mediaFile, tempFolder);
            }

            return _packFileService.ZipFolder(tempFolder, true);
        }

        return null;
    }

    /// <summary>
    ///  creates a zip file of only the website file changes. 
    /// </summary>
    public MemoryStream PackWebsiteFiles(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackWebsiteFiles), request))
        {
            return PackFiles(request, "files.config");
        }
    }

    /// <summary>
    ///  creates a zip file of only the website file changes. 
    /// </summary>
    public MemoryStream PackWebsiteFiles(SyncPackRequest request, IEnumerable<string> files)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackWebsiteFiles), request))
        {
            return PackFiles(request,files);
        }
    }

    /// <summary>
    ///  creates a zip file of only the system file changes. 
    /// </summary>
    public MemoryStream PackSystemFiles(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackSystemFiles), request))
        {
            return PackFiles(request, "system.config");
        }
    }

    /// <summary>
    ///  creates a zip file of only the system file changes. 
    /// </summary>
    public MemoryStream PackSystemFiles(SyncPackRequest request, IEnumerable<string> files)
    {
        using (_profilingLogger.LogRequestMethod(nameof(PackSystemFiles), request))
        {
            return PackFiles(request, files);
        }
    }

    /// <summary>
    ///  create temporary folder and pack up only the files we want to update
    /// </summary>
    private MemoryStream PackFiles(SyncPackRequest request, string hashFile)
    {
        var files = LoadRequiredFiles(request, hashFile);
        return PackFiles(request, files);
    }

    private MemoryStream PackFiles(SyncPackRequest request, IEnumerable<string> files)
    {
        // Only this page's files are packed (all of them with paging off); with no files on the page
        // the result is null, not an empty zip.
        if (request.PageSize > 0) files = files.GetPage(request.PageNumber, request.PageSize);
        if (files.Any())
        {
            // Files are copied into a fresh temp folder, so the zip holds only the required files.
            var tempFolder = GetTempFolder();

            foreach (var file in files)
            {
                _packFileService.CopyFile(file, tempFolder);
            }

            return _packFileService.ZipFolder(tempFolder, true);
        }

        return null;
    }

    /// <summary>
    ///  validate the pack - allows anything using the package to check it before we start an import.
    /// </summary>
    public SyncPackResponse ValidatePack(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ValidatePack), request))
        {
            return FireValidate(request);
        }
    }

    #region Reporting

    /// <summary>
    ///  get the handler folders in the unzipped pack file.
    /// </summary>
    public IEnumerable<string> GetHandlerFolders(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(GetHandlerFolders), request))
        {
            var handlers = _handlerService.GetHandlers(request.HandlerSet, request.HandlerGroup, HandlerActions.Export);

            var uSyncFolder = uSyncPath.SyncPackuSyncFolder(request.Folder);

            // Folders come in handler priority order, so items import in dependency order. Only
            // folders that exist in the pack are kept, and Distinct drops handlers that share a
            // folder.
            return handlers
                .OrderBy(x => x.Handler.Priority)
                .Select(x => x.Handler.DefaultFolder)
                .Where(x => _syncFileService.DirectoryExists(Path.Combine(uSyncFolder, x)))
                .Distinct();
        }
    }

    /// <summary>
    ///  return a structure telling the customer what the report action would do if you import the pack files.
    /// </summary>
    /// <remarks>
    ///  uses the _uSync folder in the unzipped pack files to report what would happen.
    ///  contains code that pages across the different handlers.
    /// </remarks>
    public SyncPackResponse ReportChanges(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ReportChanges), request))
        {
            // EnsurePackFolder returns early when the pack includes any files, so file-only packs
            // keep their folder.
            EnsurePackFolder(request);

            // this gets the current handler folder.
            var current = GetPagedFolder(request);
            // No handler folders in the pack. That is an error only if the pack carries no files
            // either. Otherwise the report is an empty, complete result.
            if (current is null)
            {
                if (!request.Options.IncludeAnyFiles()) 
                {
                    throw new KeyNotFoundException("Cannot find any valid folders in pack file, you might have disabled handlers, or the pack file might be empty");
                }

                return SyncPackResponseHelper.Succeed([], 0, true);
            }

            var resetPaging = false;
            var allProcessed = false;
            var nextFolder = current?.FolderName ?? string.Empty;
            IEnumerable<uSyncAction> result;
            int processCount;

            if (request.PageSize > 0)
            {
                // do the import by page.
                var options = GetImportOptions(request, current.ProgressMin, current.ProgressMax);
                // The ordered nodes are cached per folder under the "report" key, so later pages
                // reuse the same order.
                var nodes = GetOrderedNodes(request.Folder, current.FolderName, request.HandlerSet, "report");

                // processCount is the total node count for the folder, not the page count, so
                // paging can be checked against it.
                result = _uSyncService.ReportPartial(nodes, options, out processCount);

                // After the last page of a folder, the response moves on to the next folder and
                // tells the caller to reset paging to page 0.
                if (request.IsPagingComplete(processCount))
                {
                    // go on to the next folder
                    nextFolder = GetNextHandlerFolder(request, current.FolderName);
                    resetPaging = true;
                }

                // either we got a new nextfolder, so we are done or we didn't, so we have to use the current one
                allProcessed = AllFoldersAreProcessed(nextFolder);
            }
            else
            {
                // do the import by whole folder (paging is turned off)
                var options = SyncHandlerService.MakeHandlerOptions(request.HandlerSet);

                // With paging off, the whole report runs in one call and is always complete.
                result = _uSyncService.Report(uSyncPath.SyncPackuSyncFolder(request.Folder), options, request.Callbacks);
                processCount = result.Count();
                allProcessed = true;
            }

            // Actions, inline media files and media keys are saved on every page, so later
            // pack steps know what to bring across.
            SaveActions(request.Folder, result);
            SaveMediaFiles(request.Folder, result);
            SaveMediaKeys(request.Folder, result);

            var response = SyncPackResponseHelper.Succeed(result, nextFolder, processCount, allProcessed);
            response.ResetPaging = resetPaging;
            // Page count for the message. For example, 230 nodes at a page size of 100 gives 3.
            var pageCount = request.PageSize > 0 ? Math.Ceiling(processCount / (decimal)request.PageSize) : 1;
            response.Message = $"Processed {request.HandlerFolder} ({request.PageNumber+1}/{pageCount})";

            return response;
        }
    }

    /// <summary>
    ///  report on the changes to the websitefiles - very similar to the package report functions. 
    /// </summary>
    public SyncPackResponse ReportWebsiteFileChanges(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ReportWebsiteFileChanges), request))
        {
            if (request.Options is not null && (request.Options.IncludeFileHash || request.Options.IncludeFiles))
            {
                return ReportFileChanges(request, "files.config", ChangeType.Update);
            }

            return SyncPackResponseHelper.Succeed([], 0, true);
        }
    }

    /// <summary>
    ///  report the changes to the system files. 
    /// </summary>
    public SyncPackResponse ReportSystemChanges(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ReportSystemChanges), request))
        {
            if (request.Options.IncludeSystemFileHash || request.Options.IncludeSystemFiles)
            {
                return ReportFileChanges(request, "system.config", ChangeType.WillChange);
            }

            return SyncPackResponseHelper.Succeed([], 0, true);
        }
    }

    private SyncPackResponse ReportFileChanges(SyncPackRequest request, string hashFile, ChangeType changeType)
    {
        var files = CalculateFileChangesFromHashFile(request, hashFile);
        SaveRequiredFiles(request.Folder, hashFile, files);

        // File reports are never paged: the whole list is built in one call.
        var result = new SyncPackResponse(true) { Total = files.Count, AllPagesProcessed = true };

        if (result.Total > 0)
        {
            uSyncActionHelper<IFile>.ReportAction(
                 ChangeType.WillChange, "Files", "Files", hashFile, Guid.NewGuid(), "Files", $"{result.Total} Files"
                 );

            // One action per changed file. The change type tells website updates apart from system
            // changes.
            result.Actions = files.Select(
                x => uSyncActionHelper<IFile>.ReportAction(changeType, x, x, x, Guid.NewGuid(), "Files", ""));

            SaveActions(request.Folder, result.Actions);
        }
        else
        {
            result.Actions = [];
        }

        return result;
    }

    public IEnumerable<string> GetRequiredWebsiteFileNames(string folder)
    {
        return _packFileService.LoadRequiredFiles(folder, "files.config");
    }

    public IEnumerable<string> GetRequiredSystemFileNames(string folder)
    {
        return _packFileService.LoadRequiredFiles(folder, "system.config");
    }

    /// <summary>
    ///  gets all the actions saved in the pack folder by the report. 
    /// </summary>
    public SyncPackResponse GetReportActions(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(GetReportActions), request))
        {
            var actions = LoadActions(request.Folder);
            return SyncPackResponseHelper.Succeed(actions, actions.Count, true);
        }
    }

    /// <summary>
    ///  after we have done a report we want to clean up the actions and remove any that
    ///  are not needed. 
    /// </summary>
    public void CleanReportedFolder(string folder)
    {
        var actions = LoadActions(folder);

        // remove the 'clean' actions from the list  - so we only need to consider
        // and bring across the valid files.
        _packFileService.CleanActions(folder);
        // With no actions, or any deletes, the pack folder is left whole.
        if (actions.Count == 0) return;

        if (actions.HasDeletes()) return;

        // we can clean the folder.
        _packFileService.RemoveCleanFiles(folder);
        _packFileService.RemoveNoChangeConfigFiles(folder, actions);
        _packFileService.RemoveEmptyFolders(folder);
    }
    #endregion

    #region Save Items (import)

    /// <summary>
    ///  import the media files we have 
    /// </summary>
    public SyncPackResponse ImportMedia(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportMedia), request))
        {
            // The full media list is loaded on every page, so the total stays the same across
            // requests.
            var packMediaFiles = _packFileService.GetPackMediaFiles(request.Folder).ToList();
            var mediaFiles = packMediaFiles
                .GetPage(request.PageNumber, request.PageSize);

            var currentIndex = request.PageNumber * request.PageSize;
            foreach (var file in mediaFiles)
            {
                // The index goes up before each update, so progress counts from 1.
                currentIndex++;
                request.SendUpdate(Path.GetFileNameWithoutExtension(file), currentIndex, packMediaFiles.Count);
                _mediaFileService.RestoreMediaFile(request.Folder, file);
            }

            var total = packMediaFiles.Count;
            return SyncPackResponseHelper.Succeed(total, request.IsPagingComplete(total));
        }
    }

    /// <summary>
    ///  import the website files.
    /// </summary>
    public SyncPackResponse ImportWebsiteFiles(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportWebsiteFiles), request))
        {
            return ImportFiles(request, "files.config");
        }
    }

    /// <summary>
    ///  import the items in the pack, a handler folder (and page) at a time. 
    /// </summary>
    /// <remarks>
    ///  when a folder is complete the next folder is returned with a '__' prefix,
    ///  so the next call does the second pass for that folder.
    /// </remarks>
    public SyncPackResponse ImportItems(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportItems), request))
        {
            EnsurePackFolder(request);

            // prefixed folder, is a second pass on an item therefore we can use a different method.
            var isSecondPass = (!string.IsNullOrEmpty(request.HandlerFolder) && request.HandlerFolder[0] == '_');
            if (!string.IsNullOrEmpty(request.HandlerFolder))
            {
                request.HandlerFolder = request.HandlerFolder.TrimStart('_');
            }

            if (isSecondPass) return ImportHandlerItemsSecondPass(request);

            var currentFolder = GetPagedFolder(request);
            var resetPaging = false;
            bool allProcessed;

            var actions = new List<uSyncAction>();
            int total = 0;
            var nextFolder = string.Empty;

            if (!string.IsNullOrEmpty(currentFolder?.FolderName))
            {
                // do the import by page.
                var options = GetImportOptions(request, currentFolder.ProgressMin, currentFolder.ProgressMax);
                // The ordered nodes are cached under an "import" key, separate from the report
                // order.
                var nodes = GetOrderedNodes(request.Folder, currentFolder.FolderName, request.HandlerSet, "import");

                nextFolder = currentFolder.FolderName;
                actions.AddRange(_uSyncService.ImportPartial(nodes, options, out total));
                // Actions are merged into the saved list on every page, so the second pass and the
                // finalize step can read them.
                SaveActions(request.Folder, actions);

                if (request.IsPagingComplete(total))
                {
                    // go on to the second pass of this folder
                    nextFolder = (nextFolder[0] != '_')
                        ? $"__{currentFolder.FolderName}"
                        : GetNextHandlerFolder(request, currentFolder.FolderName);
                    resetPaging = true;
                }

                allProcessed = AllFoldersAreProcessed(nextFolder);
            }
            else
            {
                // nothing here.
                allProcessed = true;
            }

            var response = SyncPackResponseHelper.Succeed(actions, nextFolder, total, allProcessed);
            // After the first pass of a folder, the response moves to the "__" prefixed name, and
            // paging restarts for the second pass.
            response.ResetPaging = resetPaging; // reset paging effectively means do the second pass folders
            response.Message = $"Imported {request.HandlerFolder} ({request.PageNumber+1}/{(request.PageSize > 0 ? Math.Ceiling(total/(decimal)request.PageSize) : 1)})";

            return response;
        }
    }

    public SyncPackResponse ImportHandlerItemsSecondPass(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportHandlerItemsSecondPass), request))
        {
            bool resetPaging = false;

            EnsurePackFolder(request);

            var handler = _handlerService.GetHandlerByFolder(request.HandlerFolder, request.HandlerSet, HandlerActions.Import);
            
            // we get the handler based on the folder - if no handler then someting has gone wrong.
            if (handler is null) return new SyncPackResponse(false) { Message = "Cannot find handler for folder" };

            // get a list of all the actions for this handler - these are the things that we want to do a second pass on. 
            var handlerActions = LoadActions(request.Folder)
                .Where(x => x.Success && x.Change > ChangeType.NoChange && x.HandlerAlias == handler.Alias).ToList();

            var total = handlerActions.Count;
            if (handlerActions.Count > 0)
            {
                var options = GetImportOptions(request, 0, 100);
                _uSyncService.ImportPartialSecondPass(handlerActions, options);
            }

            var nextFolder = "";
            // When the second pass is done, the next handler folder follows. Otherwise the same
            // folder is requested again with its "__" prefix.
            if (request.IsPagingComplete(total))
            {
                nextFolder = GetNextHandlerFolder(request, request.HandlerFolder);
                resetPaging = true;
            }
            else
            {
                // were not complete, so we go around on again.
                nextFolder = $"__{request.HandlerFolder}";
            }

            var allProcessed = AllFoldersAreProcessed(nextFolder);
            var response = SyncPackResponseHelper.Succeed(handlerActions, nextFolder, total, allProcessed);
            response.ResetPaging = resetPaging;
            return response;
        }
    }

    [Obsolete("Second pass happens in import items")]
    public SyncPackResponse ImportItemsSecondPass(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportItemsSecondPass), request))
        {
            if (_syncFileService.DirectoryExists(request.Folder))
            {
                // do second pass on all those actions that are not complete, and could not finish first time round.
                var actions = LoadActions(request.Folder).Where(x => x.Success && x.Change > ChangeType.NoChange).ToList();

                var total = actions.Count;

                if (actions.Count > 0)
                {

                    var options = GetImportOptions(request, 0, 100);

                    _uSyncService.ImportPartialSecondPass(actions, options);
                    var pagingFinished = request.IsPagingComplete(total);
                    return SyncPackResponseHelper.Succeed(actions, total, pagingFinished);
                }
            }

            return SyncPackResponseHelper.Succeed(true);
        }
    }

    /// <summary>
    ///  after the import has run we want to run the post import and clean steps. 
    /// </summary>
    public SyncPackResponse ImportFinalize(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportFinalize), request))
        {
            // we don't check paging as anything no longer in the uSyncFolder
            // will not get processed, as there is nothing there.

            var uSyncFolder = uSyncPath.SyncPackuSyncFolder(request.Folder);

            if (_syncFileService.DirectoryExists(uSyncFolder))
            {
                var actions = LoadActions(request.Folder);

                var postActions = ProcessPostActions(request, actions).ToList();
                // Clean actions run only when there were no post-import actions or all of them
                // succeeded.
                if (postActions.Count == 0 || postActions.All(x => x.Success))
                {
                    postActions.AddRange(ProcessCleanActions(request, actions));
                }
                
                SaveActions(request.Folder,postActions);
                // The bulk import is closed with all saved actions, not just the post-import ones.
                _uSyncService.FinishBulkProcess(HandlerActions.Import, actions);

                // Clean actions are dropped from the saved list after finalizing, so the stored
                // actions do not repeat them.
                RemoveCleanActions(request.Folder);

                return SyncPackResponseHelper.Succeed(postActions, postActions.Count, true);
            }

            return SyncPackResponseHelper.Succeed(true);
        }
    }

    private IEnumerable<uSyncAction> ProcessPostActions(SyncPackRequest request, IEnumerable<uSyncAction> actions)
    {
        var postImportActions = actions
            .Where(x => x.Success && x.Change > ChangeType.NoChange && !string.IsNullOrWhiteSpace(x.FileName))
            .ToList();

        if (postImportActions.Count > 0)
        {
            var importOptions = new uSyncPagedImportOptions
            {
                HandlerSet = request.HandlerSet,
                Callbacks = request.Callbacks
            };

            // The full action list is passed on, even though only successful, changed, file-backed
            // actions decide whether this runs.
            return _uSyncService.ImportPartialPostImport(actions, importOptions);
        }

        return [];
    }

    private IEnumerable<uSyncAction> ProcessCleanActions(SyncPackRequest request, IEnumerable<uSyncAction> actions)
    {
        // A single failed action stops all clean-up, so nothing is removed after a partial import.
        if (actions.Any(x => !x.Success)) return [];

        var cleanImportActions = actions.Where(x => x.Success && x.Change == ChangeType.Clean  && !string.IsNullOrWhiteSpace(x.FileName)).ToList();
        if (cleanImportActions.Count > 0)
        {
            var importOptions = new uSyncPagedImportOptions
            {
                HandlerSet = request.HandlerSet,
                Callbacks = request.Callbacks
            };

            return _uSyncService.ImportPostCleanFiles(cleanImportActions, importOptions);
        }

        return [];
    }

    /// <summary>
    ///  import system files.
    /// </summary>
    public SyncPackResponse ImportSystemFiles(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(ImportSystemFiles), request))
        {
            return ImportFiles(request, "system.config");
        }
    }

    private bool FileContentIsReadonly()
    {
        // the file is 'read-only' when we are in production mode
        return _capabilityChecker.HasRuntimeMode && _configuration.IsUmbracoRunningInProductionMode() == true;
    }

    private SyncPackResponse ImportFiles(SyncPackRequest request, string hashFile)
    {
        // In read-only mode no files are written, yet the step still succeeds with a count of 0.
        if (FileContentIsReadonly()) return SyncPackResponseHelper.Succeed(0, true);

        var files = LoadRequiredFiles(request, hashFile);
        var assemblyName = _packFileService.GetAssemblyNameFromHashFile(request, hashFile);

        var restoredFiles = _packFileService.RestoreFiles(request.Folder, files).ToList();
        // Using statements are renamed only when files were restored and the hash file names an
        // assembly.
        if (restoredFiles.Count > 0 && !string.IsNullOrWhiteSpace(assemblyName))
        {
            // check all the pack file for extra using statements 
            // if there are any we have to update the assembly using statements
            RenameAssemblyUsingStatements(request, assemblyName);
        }

        return SyncPackResponseHelper.Succeed(restoredFiles.Count, true);
    }

    private void RenameAssemblyUsingStatements(SyncPackRequest request, string assemblyName)
    {
        // References are always rewritten across the website file list, even when system files
        // were the ones restored.
        var files = LoadRequiredFiles(request, "files.config");
        _packFileService.RenameAssemblyRefs(request.Folder,files, assemblyName);
    }

    /// <summary>
    ///  gets paged actions from the report folder. 
    /// </summary>
    public SyncPackResponse GetImportResults(SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(GetImportResults), request))
        {
            var actions = LoadActions(request.Folder);
            return SyncPackResponseHelper.Succeed(actions, actions.Count, true);
        }
    }

    /// <summary>
    ///  get the ordered nodes for a folder.
    /// </summary>
    /// <remarks>
    ///  'report' phase saves the ordered nodes into a json cache. 
    /// </remarks>
    public IList<OrderedNodeInfo> GetOrderedNodes(string folder, string handlerFolder, string handlerSet, string method)
    {
        var handler = _handlerService.GetHandlerByFolder(handlerFolder, handlerSet, HandlerActions.All);

        // we need to reference the handlers to work out there is a difference between
        // getting the ordernodes for a report opposed to getting them for import.
        var items = LoadOrderedNodes(folder, handlerFolder, method);

        // Nothing is cached yet for this folder and method, so the nodes are loaded from the pack
        // and then saved. Later pages then get the same order.
        if (items.Count == 0)
        {
            var handlerFileFolder = Path.Combine(uSyncPath.SyncPackuSyncFolder(folder), handlerFolder);
            if (handler is not null)
            {
                items = _uSyncService.LoadOrderedNodes(handler, [handlerFileFolder]);
            }
            else
            {
                // Without a handler, the nodes are loaded from the handler folder in the pack.
                items = _uSyncService.LoadOrderedNodes([handlerFileFolder]);
            }

            SaveOrderedNodes(folder, handlerFolder, method, items);
        }

        return items;
    }

    public IList<OrderedNodeInfo> LoadOrderedNodes(string folder, string handler, string method)
    {
        return _packFileService.LoadOrderedNodes(folder, handler, method).ToList();
    }

    public void SaveOrderedNodes(string folder, string handler, string method, IEnumerable<OrderedNodeInfo> nodes)
    {
        _packFileService.SaveOrderedNodes(folder, handler, method, nodes);
    }

    /// <summary>
    ///  load actions from the save actions folder
    /// </summary>
    public IList<uSyncAction> LoadActions(string folder)
    {
        return _packFileService.LoadActions(folder).ToList();
    }

    /// <summary>
    ///  save the complete list of actions. 
    /// </summary>
    /// <remarks>
    ///  previously we would page each time we did an import, this writes 1000 actions in
    ///  at a time, but that was heavy on disk, and we never needed that much data - we 
    ///  only ever needed to know the changes and what they needed to be brought out of the pack.
    ///  so now we load in all the actions, and only save the most recent (current) action for any
    ///  item to the save list. 
    /// </remarks>
    public IList<uSyncAction> SaveActions(string folder, IEnumerable<uSyncAction> actions)
    {
        var items = LoadActions(folder);

        foreach (var action in actions)
        {
            var pos = -1;
            // Clean and non-clean actions for the same key are stored as separate entries. Each
            // replaces only the latest entry of its own kind.
            if (action.Change != ChangeType.Clean)
            {
                pos = items.FindIndex(x => x.key == action.key
                && x.Change != ChangeType.Clean);
            }
            else
            {
                pos = items.FindIndex(x => x.key == action.key
                && x.Change == ChangeType.Clean);
            }

            if (pos != -1)
            {
                // An existing entry is replaced, so only the latest action for each item is kept.
                items[pos] = action;
            }
            else
            {
                items.Add(action);
            }
        }

        _packFileService.SaveActions(folder, items);
        return items;
    }

    public void RemoveCleanActions(string folder)
    {
        // we need to remove the clean actions before we bleed this down into the imports
        // we keep a clone of the actions being applied for rollbacks - but we don't need
        // to store the repeat clean actions. 
        var items = LoadActions(folder);
        _packFileService.SaveActions(folder, items.Where(x => x.Change != ChangeType.Clean));
    }

    public void CleanActions(string folder)
    {
        _packFileService.CleanActions(folder);
    }

    public IList<Guid> GetMediaKeys(string folder)
    {
        return _packFileService.LoadMediaKeys(folder).ToList();
    }

    /// <summary>
    ///  gets the list of media that is used as part of the pack (like imgs in a page)
    /// </summary>
    public IList<string> GetInlineMediaFiles(string folder)
    {
        return _packFileService.LoadInlineMediaFiles(folder).ToList();
    }

    /// <summary>
    ///  save the media udis, gathered from the pack report, 
    /// </summary>
    private void SaveMediaKeys(string folder, IEnumerable<uSyncAction> actions)
    {
        // media udi's have changed, like a media picker, then we save those udis so the 
        // media items can be packaged up and made available. 

        // or its a collection of media items that is in the actions already. 

        var mediaUdis = actions
            .Where(x => x.Change != ChangeType.NoChange
                && x.HandlerAlias.InvariantEquals("mediaHandler"))
            .Select(x => x.key);

        // New media keys are merged with those already saved, and duplicates are removed.
        if (mediaUdis.Any())
        {
            var items = GetMediaKeys(folder).ToList();
            items.AddRange(mediaUdis);
            _packFileService.SaveMediaKeys(folder,
                items.Distinct());
        }
    }

    /// <summary>
    ///  save the list of media that need to be moved about as a result of a pack. 
    /// </summary>
    private void SaveMediaFiles(string folder, IEnumerable<uSyncAction> actions)
    {
        // media files that are inline (i.e part of 
        // any import need to be packaged up in the pack 
        // download, this just saves the list, the pack step
        // does some actually grabbing. 

        var mediaFiles = actions
            .Where(x => x.Change != ChangeType.NoChange
                && x.HandlerAlias.InvariantEquals("MediaFileHandler")
                && !string.IsNullOrWhiteSpace(x.Name))
            .Select(x => x.Name.Replace('/', Path.DirectorySeparatorChar));

        // New files are merged with those saved on earlier pages, and duplicates are removed.
        if (mediaFiles.Any())
        {
            var files = GetInlineMediaFiles(folder).ToList();
            files.AddRange(mediaFiles);
            _packFileService.SaveInlineMediaFiles(folder, files.Distinct());
        }
    }

    private IList<string> CalculateFileChangesFromHashFile(SyncPackRequest request, string hashFile)
    {
        return _packFileService.CalculateFileChangesFromHashFile(request, hashFile).ToList();
    }

    private IList<string> LoadRequiredFiles(SyncPackRequest request, string hashFile)
    {
        var files = _packFileService.LoadRequiredFiles(request.Folder, hashFile).ToList();

        // System exclusions apply to both website and system file lists.
        RemoveExclusions(files, request.Options?.SystemExclusions);
        return files;
    }

    private void SaveRequiredFiles(string folder, string hashFile,IEnumerable<string> files)
    {
        _packFileService.SaveRequiredFiles(folder, hashFile, files);
    }

    #endregion

    /// <summary>
    ///  get the temporary packFolder -  creates a
    ///  GUID folder in the temp folder that we can build the pack in
    /// </summary>
    private string GetTempFolder()
    {
        return _packFileService.MakeTempFolder(_packRoot);
    }

    public void EnsurePackFolder(SyncPackRequest request)
    {
        // some packages might skip backoffice content, if we have added files in, 
        // our pack folder will be out of date (will not be deleted and recreated by the clean up steps).
        if (request.Options?.IncludeAnyFiles() == true) return;

        _packFileService.EnsurePackFolder(uSyncPath.SyncPackuSyncFolder(request.Folder));
    }

    /// <summary>
    ///  split the handlers into 'folders' 
    /// </summary>
    private FolderInfo GetPagedFolder(SyncPackRequest request)
    {
        var folders = GetHandlerFolders(request).ToList();
        if (folders == null || folders.Count == 0) return null;

        var result = new FolderInfo() { ProgressMax = 100 };

        if (string.IsNullOrWhiteSpace(request.HandlerFolder))
        {
            // top of the import
            if (folders.Count > 0)
            {
                // split the progress into all the folders (0 - 100)
                result.ProgressMin = 0;
                // Progress is split evenly by integer division. For example, 3 folders give 33, so
                // the last folder ends at 99, not 100.
                result.ProgressMax = 100 / folders.Count;
                result.FolderName = folders[0];
                return result;
            }
        }
        else if (folders.Contains(request.HandlerFolder))
        {
            result.FolderName = request.HandlerFolder;
            var range = 100 / folders.Count;
            var index = folders.IndexOf(request.HandlerFolder);
            // For example, with 3 folders, index 2 covers 66 to 99.
            result.ProgressMin = range * index;
            result.ProgressMax = range * index + range;
            return result;
        }

        // A folder name that is given but not in the pack throws.
        throw new DirectoryNotFoundException(request.HandlerFolder);
    }
    private class FolderInfo
    {
        public int ProgressMin { get; set; }
        public int ProgressMax { get; set; }
        public string FolderName { get; set; }
    }

    private string GetNextHandlerFolder(SyncPackRequest request, string currentFolder)
    {
        var folders = GetHandlerFolders(request).ToList();

        var index = folders.IndexOf(currentFolder);
        // An unknown current folder ends the run, just like the last folder.
        if (index == -1) return string.Empty;

        index++; // next folder
        if (index < folders.Count) return folders[index];

        return string.Empty;
    }

    /// <summary>
    ///  are we all processes (i.e no folders left)
    /// </summary>
    private static bool AllFoldersAreProcessed(string folder)
        => string.IsNullOrWhiteSpace(folder);

    private uSyncPagedImportOptions GetImportOptions(SyncPackRequest request, int min, int max)
    {
        var options = new uSyncPagedImportOptions()
        {
            ImportId = request.RequestId,
            HandlerSet = request.HandlerSet,
            Callbacks = request.Callbacks,
            PageNumber = request.PageNumber,
            PageSize = request.PageSize,
            Settings = request.Options?.Attributes?
                .Where(x => x.Value != null)
                .ToDictionary(k => k.Key, v => v.Value == null ? "" : v.Value.ToString())
                ?? [],
            IncludeDisabledHandlers = request.IncludeDisabledHandlers,
            ProgressMin = min,
            ProgressMax = max,
            PauseDuringImport = false,
            EnableRollback = true,
        };

        if (!string.IsNullOrEmpty(request.User))
        {
            // get the UserId we can then pass along to the import
            options.UserId = _userService.GetByEmail(request.User)?.Id ?? Constants.Security.SuperUserId;
        }

        options.Settings ??= [];

        if (request.Options?.Cultures is not null && request.Options.Cultures.Any())
        {
            options.Settings["Cultures"] = string.Join(",", request.Options.Cultures);
        }

        if (request.Options?.IncludeContent is true)
        {
            options.Settings["IncludeContent"] = true.ToString();
        }
        
        return options;

    }

    #region event stuff
    public static event uSyncPackEvent ValidatingPack;

    private static SyncPackResponse FireValidate(SyncPackRequest request)
    {
        // A handler can cancel, and its cancellation message then becomes the failure.
        if (ValidatingPack is not null)
        {
            var args = new uSyncPackEventArgs() { Request = request };
            ValidatingPack?.Invoke(args);

            if (args.Cancel) return SyncPackResponseHelper.Fail(args.CancellationMessage);
        }

        return SyncPackResponseHelper.Succeed(true);
    }
    #endregion

    public async Task<SyncPackResponse> CreateRestorePoint(string name, string source, SyncPackRequest request)
    {
        using (_profilingLogger.LogRequestMethod(nameof(CreateRestorePoint), request))
        {
            var restoreAlias = request.AdditionalData.ValueOrDefault(Restore.uSyncRestorePoints.Options.RestoreAlias, "");
            var restoreStep = request.AdditionalData.ValueOrDefault(Restore.uSyncRestorePoints.Options.RestoreStep, "");
            var restorePage = request.AdditionalData.ValueOrDefault(Restore.uSyncRestorePoints.Options.RestorePage, 0);
            var restoreClean = request.AdditionalData.ValueOrDefault(Restore.uSyncRestorePoints.Options.RestoreClean, false);

            // Progress is reported against a fixed total of 25.
            request.Callbacks?.Update($"Creating Restore point || {restoreAlias} - {restoreStep} / {restorePage} ", restorePage, 25);             

            var processingResponse = await _processingService.Process(new SyncProcessingRequest
            {
                Id = request.RequestId,
                Strategy = Restore.uSyncRestorePoints.Strategies.Create,
                Title = name,
                User = request.User ?? "Default",
                Source = source,
                Action = new SyncProcessingRequestAction
                {
                    Alias = restoreAlias,
                    Step = restoreStep,
                    Page = restorePage,
                    PageSize = request.PageSize 
                }
            });

            // Completion comes from the processing service, not from the request's paging.
            var response = new SyncPackResponse(true) { Success = true, AllPagesProcessed = processingResponse.Complete };
            // The next alias, step and page are returned, so the caller can send them back on the
            // next request. The restore_clean value is passed through unchanged.
            response.AdditionalData.TryAdd(Restore.uSyncRestorePoints.Options.RestoreAlias, processingResponse.Next.Alias);
            response.AdditionalData.TryAdd(Restore.uSyncRestorePoints.Options.RestoreStep, processingResponse.Next.Step);
            response.AdditionalData.TryAdd(Restore.uSyncRestorePoints.Options.RestorePage, processingResponse.Next.Page);
            response.AdditionalData.TryAdd(Restore.uSyncRestorePoints.Options.RestoreClean, restoreClean);

            return response;
        }
    }

}
