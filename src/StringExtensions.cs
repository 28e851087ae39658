using System.Text.RegularExpressions;

namespace uSync.Expansions.Core;


/// <summary>
/// Regex matching here ignores case. An empty pattern array never matches.
/// </summary>
internal static class StringExtensions
{
    /// <summary>
    /// check if an input matches any of the patterns
    /// </summary>
    public static bool MatchesAny(this string input, string[] patterns)
        => patterns.Any(x => Regex.IsMatch(input, x, RegexOptions.IgnoreCase));

    /// <summary>
    /// check that the patterns are valid, and if they are not strip them out of the array,
    /// 
    /// it means someone cannot upgrade to the latest version and have an invlaid regex pattern
    /// exclude the site from uSync.
    /// </summary>
    public static string[] ValidateRegEx(this string[] patterns)
    {
        // Blank patterns are dropped before parsing. Valid patterns keep their original order.
        List<string> valid = [];

        foreach (var pattern in patterns.Where(x => !string.IsNullOrWhiteSpace(x)))
        {
            try
            {
                // Invalid patterns throw ArgumentException while being parsed, so they are skipped
                // instead of stopping later matching.
                Regex.IsMatch(string.Empty, pattern);
                valid.Add(pattern);
            }
            catch (ArgumentException)
            {
                // not a valid regex we should skip.
            }
        }

        return valid.ToArray();
    }
}
