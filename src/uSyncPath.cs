namespace uSync.Expansions.Core;


/// <summary>
///  Additional info to get paths
/// </summary>
public static class uSyncPath
{
    /// <summary>
    ///  for a given relative path get the path relative to a root path.
    /// </summary>
    public static string GetRelativePath(string rootPath, string file)
    {
        rootPath = rootPath.CleanPath(trimEnd: true);
        file = file.CleanPath(trimEnd: false);

        // The file must be longer than the root. A file equal to the root, or shorter, throws the
        // mismatch exception.
        if (file.Length > rootPath.Length)
        {
            // The prefix check ignores case and needs a separator after the root.
            if (!file.StartsWith(rootPath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new ArgumentException("file is not in root path", nameof(file));
            }

            return file[rootPath.Length..].TrimStart('\\', '/');
        }

        throw new ArgumentException($"mismatch [{rootPath}] [{file}]", nameof(file));
    }

    /// <summary>
    ///  Take a given path, make sure it has full directory separators and is expanded.
    /// </summary>
    private static string CleanPath(this string path, bool trimEnd)
    {
        // GetFullPath resolves relative paths and ".." segments. Alternate separators become the
        // platform separator first, and one pass collapses doubled separators.
        var clean = Path.GetFullPath(path
            .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)
            .Replace(new string(Path.DirectorySeparatorChar, 2), Path.DirectorySeparatorChar.ToString())
        );

        return trimEnd ? clean.TrimEnd(Path.DirectorySeparatorChar) : clean;
    }


    /// <summary>
    ///  Return the target path for a given file, by using the root and checking the current file.
    /// </summary>
    public static string GetTargetPath(string sourceFolder, string targetFolder, string file)
        => Path.GetFullPath(Path.Combine(targetFolder, GetRelativePath(sourceFolder, file)));

    /// <summary>
    ///  Take a given server path, and make it an APP path. 
    /// </summary>
    /// <remarks>
    ///  If the path doesn't start with '~', it is assumed to be relative to the root
    ///  file path.
    ///  
    ///  all directory separators are replaced with '/' used for Umbraco. 
    /// </remarks>
    public static string MakeAppPath(string path)
    {
        // A path that already starts with '~' keeps its shape; only separators change.
        if (path.StartsWith("~"))
            return path.Replace(Path.DirectorySeparatorChar, '/');

        // Leading separators are stripped so there is exactly one '/' after '~'. On Windows,
        // "\css\site.css" gives "~/css/site.css".
        return "~/" + path.TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
    }

    #region pack paths
    /// <summary>
    /// Pack layout: handler files go under "uSync/&lt;handlerFolder&gt;", and the file and system
    /// hashes sit at the pack root.
    /// </summary>
    public static string SyncPackuSyncFolder(string folder)
        => Path.Combine(folder, "uSync");

    public static string SyncPackHandlerFolder(string folder, string handlerFolder)
        => Path.Combine(folder, "uSync", handlerFolder);

    public static string SyncPackFileHash(string folder)
        => Path.Combine(folder, "files.config");

    public static string SyncPackSystemHash(string folder)
        => Path.Combine(folder, "system.config");
    #endregion
}
