/*
 * Turns a Udi into a cache key by using its string form unchanged.
 */
using Umbraco.Cms.Core;

namespace uSync.Expansions.Core.Cache;

public static class UdiCacheExtensions
{
    public static string GetCacheKey(this Udi udi) => udi.ToString();

}
