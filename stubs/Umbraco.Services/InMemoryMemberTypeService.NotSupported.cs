// Stand-in for Umbraco 13's MemberTypeService: the IMemberTypeService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryMemberTypeService : global::Umbraco.Cms.Core.Services.IMemberTypeService
{
    string global::Umbraco.Cms.Core.Services.IMemberTypeService.GetDefault() => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.HasContentNodes(int id) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<string[]> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.ValidateComposition(global::Umbraco.Cms.Core.Models.IMemberType compo) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.HasContainerInPath(string contentPath) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.HasContainerInPath(int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.GetContainers(global::Umbraco.Cms.Core.Models.IMemberType contentType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.GetContainers(string folderName, int level) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.OperationResultType, global::Umbraco.Cms.Core.Models.EntityContainer>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.RenameContainer(int id, string name, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.Move(global::Umbraco.Cms.Core.Models.IMemberType moving, int containerId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType, global::Umbraco.Cms.Core.Models.IMemberType>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.Copy(global::Umbraco.Cms.Core.Models.IMemberType copying, int containerId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMemberType global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.Copy(global::Umbraco.Cms.Core.Models.IMemberType original, string alias, string name, int parentId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMemberType global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMemberType>.Copy(global::Umbraco.Cms.Core.Models.IMemberType original, string alias, string name, global::Umbraco.Cms.Core.Models.IMemberType parent) => throw new global::System.NotSupportedException();
}
