/*
 * Declares an empty service class whose parameterless constructor does nothing and which holds no
 * state.
 */
using Umbraco.Cms.Core.IO;
using Umbraco.Extensions;

using uSync.BackOffice;

namespace uSync.Expansions.Core.Uploads
{
    public class uSyncFileUploadService 
    {
        public uSyncFileUploadService()
        {

        }
    }
}
