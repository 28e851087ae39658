/*
 * Plain settings holder for a named cache set: reload, save and background flags.
 */
using uSync.Expansions.Core.Models;

namespace uSync.Expansions.Core.Cache
{
    public class SyncCacheOptions
    {
        public string SetName { get; set; }
        public bool Reload { get; set; }
        public bool Save { get; set; }
        public bool IsInBackground { get; set; }
    }
}
