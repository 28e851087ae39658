/*
 * Keeps per-job intermediate data as JSON files under a folder in the hosting temp path, with one
 * subfolder per job Id and one file per named entry. SaveToStorage writes a dictionary as indented
 * JSON, and GetResults and GetSingleResult read entries back. ClearStorage deletes files matching
 * a pattern, while RemoveStorage deletes the whole job folder.
 */
using Newtonsoft.Json;

using Umbraco.Cms.Core.Hosting;

using uSync.BackOffice.Services;

namespace uSync.Expansions.Core.Processing.Services;

internal class SyncProcessingStorageService : ISyncProcessingStorageService
{
    private readonly string _storageRoot;
    private readonly SyncFileService _syncFileService;

    public SyncProcessingStorageService(
        IHostingEnvironment hostingEnvironment,
        SyncFileService syncFileService)
    {
        // The root is resolved to a full path once, and each method builds paths as
        // root/{id}/{name}.json.
        _storageRoot = Path.GetFullPath(Path.Combine(hostingEnvironment.LocalTempPath, "uSync", SyncProcessing.StorageFolder));
        _syncFileService = syncFileService;
    }

    public async Task SaveToStorage(Guid id, string name, Dictionary<string, object> data)
    {
        var fileData = Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.Indented);

        var folder = Path.Combine(_storageRoot, id.ToString());

        // The folder must exist before writing, since File.WriteAllTextAsync does not create
        // directories. Saving the same name twice overwrites the earlier file.
        _syncFileService.CreateFolder(folder);

        var filePath = Path.Combine(folder, @$"{name}.json");

        await File.WriteAllTextAsync(filePath, fileData);
    }

    public List<Dictionary<string, object>?> GetResults(Guid id)
    {
        var results = new List<Dictionary<string, object>?>();

        var folder = Path.Combine(_storageRoot, id.ToString());
        var files = _syncFileService.GetFiles(folder, "*.json");
        foreach (var file in files)
        {
            // Entries come back in the order the file listing returns them, and a file that
            // deserializes to null adds a null entry.
            var content = JsonConvert.DeserializeObject<Dictionary<string, object>>(_syncFileService.LoadContent(file));
            results.Add(content);
        }

        return results;
    }

    public Dictionary<string, object?> GetSingleResult(Guid id, string name)
    {
        var file = Path.Combine(_storageRoot, id.ToString(), name + ".json");
        // A missing file yields an empty dictionary rather than null.
        if (!File.Exists(file)) return new Dictionary<string, object?>();

        return  JsonConvert.DeserializeObject<Dictionary<string, object?>>(_syncFileService.LoadContent(file));
    }

    public void ClearStorage(Guid id, string pattern)
    {
        var folder = Path.Combine(_storageRoot, id.ToString());
        var files = _syncFileService.GetFiles(folder, pattern);
        foreach (var file in files)
        {
            _syncFileService.DeleteFile(file);
        }
    }

    public void RemoveStorage(Guid id)
    {
        var folder = Path.Combine(_storageRoot, id.ToString());
        if (_syncFileService.DirectoryExists(folder))
        {
            _syncFileService.DeleteFolder(folder, true);
        }
    }
}
