// Stand-in for Umbraco 13's MediaService: the IMediaService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryMediaService : global::Umbraco.Cms.Core.Services.IMediaService
{
    int global::Umbraco.Cms.Core.Services.IMediaService.CountNotTrashed(string contentTypeAlias) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IMediaService.Count(string mediaTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetPagedOfType(int contentTypeId, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.IMedia> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetPagedOfTypes(int[] contentTypeIds, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.IMedia> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetPagedMediaInRecycleBin(long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.IMedia> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult> global::Umbraco.Cms.Core.Services.IMediaService.Move(global::Umbraco.Cms.Core.Models.IMedia media, int parentId, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.OperationResult global::Umbraco.Cms.Core.Services.IMediaService.EmptyRecycleBin(int userId) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IMediaService.RecycleBinSmells() => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMediaService.DeleteMediaOfType(int mediaTypeId, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMediaService.DeleteMediaOfTypes(global::System.Collections.Generic.IEnumerable<int> mediaTypeIds, int userId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetByLevel(int level) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMedia global::Umbraco.Cms.Core.Services.IMediaService.GetVersion(int versionId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetVersions(int id) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMediaService.DeleteVersions(int id, global::System.DateTime versionDate, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMediaService.DeleteVersion(int id, int versionId, bool deletePriorVersions, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMedia global::Umbraco.Cms.Core.Services.IMediaService.GetMediaByPath(string mediaPath) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetAncestors(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> global::Umbraco.Cms.Core.Services.IMediaService.GetAncestors(global::Umbraco.Cms.Core.Models.IMedia media) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IMediaService.Sort(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMedia> items, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMedia global::Umbraco.Cms.Core.Services.IMediaService.CreateMediaWithIdentity(string name, global::Umbraco.Cms.Core.Models.IMedia parent, string mediaTypeAlias, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMedia global::Umbraco.Cms.Core.Services.IMediaService.CreateMediaWithIdentity(string name, int parentId, string mediaTypeAlias, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.ContentDataIntegrityReport global::Umbraco.Cms.Core.Services.IContentServiceBase.CheckDataIntegrity(global::Umbraco.Cms.Core.Models.ContentDataIntegrityReportOptions options) => throw new global::System.NotSupportedException();
}
