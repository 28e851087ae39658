using System.Text.RegularExpressions;

using Umbraco.Extensions;

namespace uSync.Expansions.Core;

public static class ListExtensions
{
    /// <summary>
    /// Merge items into a list
    /// </summary>
    private static void Merge<TObject>(this IList<TObject> list, IList<TObject> items)
    {
        if (items == null || list == null)
            return;

        // Duplicates already in the list are kept. Items in the incoming list that repeat each
        // other are added once, because each add is seen by the next Contains check.
        foreach (var item in items)
            if (!list.Contains(item))
                list.Add(item);
    }

    /// <summary>
    /// remove all the empty strings from a list. 
    /// also check for valid regex strings if the patterns option is set to true.
    /// </summary>
    /// <remarks>
    /// We don't bother running clean on the patterns unless the patterns options is true
    /// so we don't confuse people adding folder exclusions or folders
    /// </remarks>
    public static void Clean(this IList<string> list, bool cleanRegEx)
    {
        // Blank and whitespace entries are always removed. Regex checking runs only when asked.
        list.RemoveAll(x => string.IsNullOrWhiteSpace(x));
        if (cleanRegEx) list.CleanRegExPatterns();
    }

    public static void MergeAndClean(this IList<string> list, IList<string> items, bool cleanRegEx = true)
    {
        // The merge runs first so the merged-in entries are cleaned too.
        list.Merge(items);
        list.Clean(cleanRegEx);
    }

    /// <summary>
    /// loop through and strip out any invalid regex expressions
    /// </summary>
    private static void CleanRegExPatterns(this IList<string> patterns)
    {
        if (patterns != null && patterns.Count > 0)
        {
            // Looping backwards means RemoveAt only shifts entries that have already been checked.
            for (int i = patterns.Count - 1; i >= 0; i--)
            {
                try
                {
                    // Matching against an empty string forces the pattern to be parsed. Any
                    // exception drops the pattern.
                    Regex.Match(string.Empty, patterns[i]);
                }
                catch
                {
                    patterns.RemoveAt(i);
                }
            }
        }
    }
}
