using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Infrastructure.Migrations;

using uSync.Expansions.Core.Models;

namespace uSync.Expansions.Core.Cache
{
    /// <summary>
    /// Migration step that empties the sync cache so cached data does not outlive culture changes.
    /// </summary>
    internal class PostCultureClearCacheMigration : MigrationBase
    {
        private readonly SyncCacheService _syncCacheService;

        public PostCultureClearCacheMigration(
            IMigrationContext context,
            SyncCacheService syncCacheService) : base(context)
        {
            _syncCacheService = syncCacheService;
        }

        protected override void Migrate()
        {
            // Clearing is best effort; any exception is swallowed so the migration plan keeps
            // going.
            try
            {
                _syncCacheService.ClearAll();
            }
            catch
            {
                // best efforts.
                // this can sometimes fail on an AddMigrationAwait after culture changes have occured.
                // it doesn't seem to cause a problem (possibly recoverable) - so we catch the exception.
            }
        }
    }
}
