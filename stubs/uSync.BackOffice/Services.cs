// Stand-in for the sync library's uSync.BackOffice.Services namespace (not available here): the
// file service that reads and writes sync files on disk, and the event service handlers are given.
using System.Xml.Linq;

using Microsoft.Extensions.Hosting;

namespace uSync.BackOffice.Services;

/// <summary>
///  Files and folders on disk. Rooted paths are used as they are; "~/" and relative paths are
///  resolved against the site's content root.
/// </summary>
public class SyncFileService
{
    private readonly string _contentRoot;

    public SyncFileService(IHostEnvironment hostEnvironment)
    {
        _contentRoot = hostEnvironment.ContentRootPath;
    }

    /// <summary>
    ///  The absolute path for a rooted, "~/" or relative path.
    /// </summary>
    public string GetAbsPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return _contentRoot;

        var clean = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        if (path.StartsWith("~/") || path.StartsWith("~\\"))
            return Path.GetFullPath(Path.Combine(_contentRoot, clean[2..]));

        if (Path.IsPathRooted(clean)) return Path.GetFullPath(clean);

        return Path.GetFullPath(Path.Combine(_contentRoot, clean));
    }

    public bool DirectoryExists(string path) => Directory.Exists(GetAbsPath(path));

    public bool FileExists(string path) => File.Exists(GetAbsPath(path));

    public void CreateFolder(string folder) => Directory.CreateDirectory(GetAbsPath(folder));

    /// <summary>
    ///  Creates the folder a file will go in.
    /// </summary>
    public void CreateFoldersForFile(string filePath)
    {
        var folder = Path.GetDirectoryName(GetAbsPath(filePath));
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
    }

    /// <summary>
    ///  Absolute paths of the files directly in a folder (not its subfolders), in ordinal order;
    ///  empty when the folder does not exist.
    /// </summary>
    public IEnumerable<string> GetFiles(string folder, string pattern)
    {
        var path = GetAbsPath(folder);
        if (!Directory.Exists(path)) return [];
        return Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly).OrderBy(x => x, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    ///  Absolute paths of the folders directly in a folder, in ordinal order; empty when the folder
    ///  does not exist.
    /// </summary>
    public IEnumerable<string> GetDirectories(string folder)
    {
        var path = GetAbsPath(folder);
        if (!Directory.Exists(path)) return [];
        return Directory.GetDirectories(path).OrderBy(x => x, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    ///  A read stream for the file, or null when it does not exist.
    /// </summary>
    public Stream? OpenRead(string path)
    {
        var file = GetAbsPath(path);
        return File.Exists(file) ? File.OpenRead(file) : null;
    }

    public string LoadContent(string path) => File.ReadAllText(GetAbsPath(path));

    public XElement LoadXElement(string path) => XElement.Load(GetAbsPath(path));

    public void SaveXElement(XElement node, string path)
    {
        CreateFoldersForFile(path);
        node.Save(GetAbsPath(path));
    }

    /// <summary>
    ///  Writes (or overwrites) the file, creating its folder.
    /// </summary>
    public void SaveFile(string path, string content)
    {
        CreateFoldersForFile(path);
        File.WriteAllText(GetAbsPath(path), content);
    }

    /// <summary>
    ///  Writes the stream from its current position to the file, creating its folder.
    /// </summary>
    public void SaveFile(string path, Stream stream)
    {
        CreateFoldersForFile(path);
        using var file = File.Create(GetAbsPath(path));
        stream.CopyTo(file);
    }

    /// <summary>
    ///  Copies (overwriting), creating the target's folder.
    /// </summary>
    public void CopyFile(string source, string target)
    {
        CreateFoldersForFile(target);
        File.Copy(GetAbsPath(source), GetAbsPath(target), true);
    }

    /// <summary>
    ///  Deletes the file; a missing file is ignored.
    /// </summary>
    public void DeleteFile(string path)
    {
        var file = GetAbsPath(path);
        if (File.Exists(file)) File.Delete(file);
    }

    /// <summary>
    ///  Deletes the folder and everything in it; a missing folder is ignored. When
    ///  <paramref name="safe"/> is set, a failure to delete is ignored too.
    /// </summary>
    public void DeleteFolder(string folder, bool safe)
    {
        var path = GetAbsPath(folder);
        if (!Directory.Exists(path)) return;

        try
        {
            Directory.Delete(path, true);
        }
        catch (Exception ex) when (safe && ex is IOException or UnauthorizedAccessException)
        {
            // safe delete: leave what could not be removed.
        }
    }
}

/// <summary>
///  Events raised around sync work; handlers are given it.
/// </summary>
public class uSyncEventService
{ }
