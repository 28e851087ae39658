// Stand-in for Umbraco 13's ContentService: the IContentService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryContentService : global::Umbraco.Cms.Core.Services.IContentService
{
    global::Umbraco.Cms.Core.Services.OperationResult global::Umbraco.Cms.Core.Services.IContentService.Rollback(int id, int versionId, string culture, int userId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetBlueprintsForContentTypes(int[] documentTypeId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContent global::Umbraco.Cms.Core.Services.IContentService.CreateContentFromBlueprint(global::Umbraco.Cms.Core.Models.IContent blueprint, string name, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.DeleteBlueprintsOfType(int contentTypeId, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.DeleteBlueprintsOfTypes(global::System.Collections.Generic.IEnumerable<int> contentTypeIds, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.PersistContentSchedule(global::Umbraco.Cms.Core.Models.IContent content, global::Umbraco.Cms.Core.Models.ContentScheduleCollection contentSchedule) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetByLevel(int level) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetAncestors(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetAncestors(global::Umbraco.Cms.Core.Models.IContent content) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetVersions(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetVersionsSlim(int id, int skip, int take) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<int> global::Umbraco.Cms.Core.Services.IContentService.GetVersionIds(int id, int topRows) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContent global::Umbraco.Cms.Core.Services.IContentService.GetVersion(int versionId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetContentForExpiration(global::System.DateTime date) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetContentForRelease(global::System.DateTime date) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetPagedContentInRecycleBin(long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.IContent> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetPagedOfType(int contentTypeId, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.IContent> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> global::Umbraco.Cms.Core.Services.IContentService.GetPagedOfTypes(int[] contentTypeIds, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.IContent> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IContentService.Count(string documentTypeAlias) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IContentService.CountPublished(string documentTypeAlias) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.DeleteOfType(int documentTypeId, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.DeleteOfTypes(global::System.Collections.Generic.IEnumerable<int> contentTypeIds, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.DeleteVersions(int id, global::System.DateTime date, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.DeleteVersion(int id, int versionId, bool deletePriorVersions, int userId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.Move(global::Umbraco.Cms.Core.Models.IContent content, int parentId, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContent global::Umbraco.Cms.Core.Services.IContentService.Copy(global::Umbraco.Cms.Core.Models.IContent content, int parentId, bool relateToOriginal, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContent global::Umbraco.Cms.Core.Services.IContentService.Copy(global::Umbraco.Cms.Core.Models.IContent content, int parentId, bool relateToOriginal, bool recursive, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.OperationResult global::Umbraco.Cms.Core.Services.IContentService.EmptyRecycleBin(int userId) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentService.RecycleBinSmells() => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.OperationResult global::Umbraco.Cms.Core.Services.IContentService.Sort(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IContent> items, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.OperationResult global::Umbraco.Cms.Core.Services.IContentService.Sort(global::System.Collections.Generic.IEnumerable<int> ids, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.PublishResult global::Umbraco.Cms.Core.Services.IContentService.SaveAndPublish(global::Umbraco.Cms.Core.Models.IContent content, string culture, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.PublishResult global::Umbraco.Cms.Core.Services.IContentService.SaveAndPublish(global::Umbraco.Cms.Core.Models.IContent content, string[] cultures, int userId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Services.PublishResult> global::Umbraco.Cms.Core.Services.IContentService.SaveAndPublishBranch(global::Umbraco.Cms.Core.Models.IContent content, bool force, string culture, int userId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Services.PublishResult> global::Umbraco.Cms.Core.Services.IContentService.SaveAndPublishBranch(global::Umbraco.Cms.Core.Models.IContent content, bool force, string[] cultures, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Services.PublishResult global::Umbraco.Cms.Core.Services.IContentService.Unpublish(global::Umbraco.Cms.Core.Models.IContent content, string culture, int userId) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentService.IsPathPublishable(global::Umbraco.Cms.Core.Models.IContent content) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentService.IsPathPublished(global::Umbraco.Cms.Core.Models.IContent content) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentService.SendToPublication(global::Umbraco.Cms.Core.Models.IContent content, int userId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Services.PublishResult> global::Umbraco.Cms.Core.Services.IContentService.PerformScheduledPublish(global::System.DateTime date) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.EntityPermissionCollection global::Umbraco.Cms.Core.Services.IContentService.GetPermissions(global::Umbraco.Cms.Core.Models.IContent content) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.SetPermissions(global::Umbraco.Cms.Core.Models.Membership.EntityPermissionSet permissionSet) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IContentService.SetPermission(global::Umbraco.Cms.Core.Models.IContent entity, char permission, global::System.Collections.Generic.IEnumerable<int> groupIds) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContent global::Umbraco.Cms.Core.Services.IContentService.CreateAndSave(string name, int parentId, string contentTypeAlias, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContent global::Umbraco.Cms.Core.Services.IContentService.CreateAndSave(string name, global::Umbraco.Cms.Core.Models.IContent parent, string contentTypeAlias, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.ContentDataIntegrityReport global::Umbraco.Cms.Core.Services.IContentServiceBase.CheckDataIntegrity(global::Umbraco.Cms.Core.Models.ContentDataIntegrityReportOptions options) => throw new global::System.NotSupportedException();
}
