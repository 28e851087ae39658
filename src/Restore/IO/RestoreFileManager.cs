/*
 * Moves restore points between a working folder under the sync temp path and zip archives named
 * "{key}.zip" in an injected IFileSystem. CreateArchive zips a key's working folder into the file
 * system. RetrieveArchive copies the archive into the temp restore folder, clears the key's
 * working folder and unpacks into it. GetAll opens each zip at the file system root and keeps
 * those that hold the restore metadata file, deserialised as a RestorePoint. The delete methods
 * act only when the archive or folder exists.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.IO;

using uSync.BackOffice.Services;
using uSync.Expansions.Core.Extensions;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Restore.Extensions;
using uSync.Expansions.Core.Restore.Models;

namespace uSync.Expansions.Core.Restore.IO;
internal class RestoreFileManager
{
    private readonly SyncFileService _syncFileService;
    private readonly SyncPackFileService _packFileService;

    private IFileSystem _fileSystem;

    private string _rootFolder;
    private string _restoreFolder;

    public RestoreFileManager(
        IHostingEnvironment hostingEnvironment,
        SyncFileService syncFileService,
        SyncPackFileService packFileService,
        IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
        _packFileService = packFileService;

        _syncFileService = syncFileService;

        _rootFolder = ""; // the root folder for the filesystem
        // Working folders ("{key}") and retrieved zips ("{key}.zip") both sit under this temp
        // path.
        _restoreFolder = hostingEnvironment.GetTempSyncPath(uSyncRestorePoints.RestoreFolder);
    }

    public bool HasArchive(Guid id)
    {
        return _fileSystem.FileExists(GetArchivePath(id));
    }

    public void CreateArchive(Guid id)
    {
        var sourcePath = GetRestoreFolder(id);

        // The zip stream is disposed once AddFile returns.
        using var zipStream = _packFileService.ZipFolder(sourcePath, true);
        _fileSystem.AddFile(GetArchivePath(id), zipStream);
    }
    public void RetrieveArchive(Guid id)
    {
        var zipPath = GetArchivePath(id);

        var zipFolder = GetRestoreFolder(id);
        // The retrieved copy sits beside the working folder of the same key, for example
        // "{id}.zip" next to "{id}".
        var restorePath = Path.Combine(_restoreFolder, $@"{id}.zip");

        // The archive stream is closed before unpacking begins.
        using (var fileStream = _fileSystem.OpenFile(zipPath))
        {
            _syncFileService.SaveFile(restorePath, fileStream);
        }

        // Clearing the working folder first means that after unpacking it holds only the archive's
        // content.
        _syncFileService.DeleteFolder(zipFolder, false);
        _packFileService.UnpackExport(restorePath, zipFolder, true);
    }

    /// <summary>
    ///  get all the restore points we currently know about.
    /// </summary>
    public IEnumerable<RestorePoint> GetAll()
    {
        var restorePoints = new List<RestorePoint>();

        // Every zip is opened. Zips without the restore file come back as null and are skipped.
        foreach (var file in _fileSystem.GetFiles(_rootFolder, "*.zip"))
        {
            using var fileStream = _fileSystem.OpenFile(file);
            var zipped = GetRestorePointFromZip(fileStream);
            if (zipped != null) restorePoints.Add(zipped);
        }

        return restorePoints;
    }

    /// <summary>
    ///  get the restore point from the zip file (if it is one)
    /// </summary>
    public RestorePoint? GetRestorePointFromZip(Stream fileStream)
    {
        using var zipArchive = new ZipArchive(fileStream);
        // Matches on the full path that GetEntry below looks up, so an archive whose restore file
        // is nested in a folder is not a restore point.
        if (!zipArchive.Entries.Any(x => x.FullName.Equals(uSyncRestorePoints.RestoreFile)))
            return null;

        using var restoreFileStream = zipArchive
            .GetEntry(uSyncRestorePoints.RestoreFile)!.Open();

        using var restoreReader = new StreamReader(restoreFileStream);
        var json = restoreReader.ReadToEnd();
        restoreReader.Close();

        var restorePoint = JsonConvert.DeserializeObject<RestorePoint>(json);
        // A restore file with no user is reported as "default".
        restorePoint!.User ??= "default";

        return restorePoint;
    }

    public void DeleteArchive(Guid key)
    {
        var filepath = GetArchivePath(key);
        // Deleting a key with no archive does nothing and does not throw.
        if (_fileSystem.FileExists(filepath))
            _fileSystem.DeleteFile(filepath);
    }

    public void DeleteRestoreFolder(Guid key)
    {
        var restoreFolder = GetRestoreFolder(key);
        if (_syncFileService.DirectoryExists(restoreFolder))
            _syncFileService.DeleteFolder(restoreFolder, false);
    }

    private string GetRestoreFolder(Guid key)
        => Path.Combine(
            _restoreFolder,
            key.ToString());

    private string GetArchivePath(Guid key)
        => Path.Combine(_rootFolder, $"{key}.zip");
}
