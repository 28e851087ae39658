using System.Collections.Generic;
using System.Linq;
using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Cache
{

    /// <summary>
    /// A cached set of dependencies along with the flags they were calculated with.
    /// </summary>
    public class SyncCachedDependency
    {
        public DependencyFlags CachedFlags { get; set; }
        public IList<uSyncDependency> Dependencies { get; set; } = new List<uSyncDependency>();
    }


    /// <summary>
    ///  Extension methods for the cache
    /// </summary>
    internal static class SyncCacheDependencyExtensions
    {
        /// <summary>
        ///  Should we cache this dependency collection.
        /// </summary>
        /// <remarks>
        ///  we don't cache those collections that include unresolved items from other systems.
        ///  e.g our site content might contain a link to: `==umb://domain/1==`
        ///  we couldn't resolved those outside of the nuCache stuff. so we don't cache that set
        ///  the nuCache cache will rebuild when the domains change which will, at that point
        ///  give us the right UDI. 
        /// </remarks>
        public static bool IsCachable(this SyncCachedDependency dependency)
            => !dependency.Dependencies.Any(x => x.Udi.EntityType == "domain");

    }

}
