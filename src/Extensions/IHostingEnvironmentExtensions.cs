using System.IO;

using Umbraco.Cms.Core.Hosting;

namespace uSync.Expansions.Core.Extensions
{
    internal static class IHostingEnvironmentExtensions
    {
        /// <summary>
        ///  temp folder for usync things - avoids us having to go and get 
        ///  uSync just to work out where these folders should go. 
        ///  
        ///  there is a helper method in uSync too - but not worth the dependency. 
        /// </summary>
        public static string GetTempSyncPath(this IHostingEnvironment env, string folder)
            => Path.GetFullPath(Path.Combine(env.LocalTempPath, "uSync", folder));
    }
}
