// Stand-in for Umbraco 13's ContentTypeService: the IContentTypeService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryContentTypeService : global::Umbraco.Cms.Core.Services.IContentTypeService
{
    global::System.Collections.Generic.IEnumerable<string> global::Umbraco.Cms.Core.Services.IContentTypeService.GetAllPropertyTypeAliases() => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<string> global::Umbraco.Cms.Core.Services.IContentTypeService.GetAllContentTypeAliases(global::System.Guid[] objectTypes) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<int> global::Umbraco.Cms.Core.Services.IContentTypeService.GetAllContentTypeIds(string[] aliases) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.HasContentNodes(int id) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<string[]> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.ValidateComposition(global::Umbraco.Cms.Core.Models.IContentType compo) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.HasContainerInPath(string contentPath) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.HasContainerInPath(int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.GetContainers(global::Umbraco.Cms.Core.Models.IContentType contentType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.GetContainers(string folderName, int level) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.OperationResultType, global::Umbraco.Cms.Core.Models.EntityContainer>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.RenameContainer(int id, string name, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.Move(global::Umbraco.Cms.Core.Models.IContentType moving, int containerId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType, global::Umbraco.Cms.Core.Models.IContentType>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.Copy(global::Umbraco.Cms.Core.Models.IContentType copying, int containerId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContentType global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.Copy(global::Umbraco.Cms.Core.Models.IContentType original, string alias, string name, int parentId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IContentType global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IContentType>.Copy(global::Umbraco.Cms.Core.Models.IContentType original, string alias, string name, global::Umbraco.Cms.Core.Models.IContentType parent) => throw new global::System.NotSupportedException();
}
