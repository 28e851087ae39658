// Stand-in for Umbraco 13's MediaTypeService: the IMediaTypeService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryMediaTypeService : global::Umbraco.Cms.Core.Services.IMediaTypeService
{
    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.HasContentNodes(int id) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<string[]> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.ValidateComposition(global::Umbraco.Cms.Core.Models.IMediaType compo) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.HasContainerInPath(string contentPath) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.HasContainerInPath(int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.GetContainers(global::Umbraco.Cms.Core.Models.IMediaType contentType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.GetContainers(string folderName, int level) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.OperationResultType, global::Umbraco.Cms.Core.Models.EntityContainer>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.RenameContainer(int id, string name, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.Move(global::Umbraco.Cms.Core.Models.IMediaType moving, int containerId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType, global::Umbraco.Cms.Core.Models.IMediaType>> global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.Copy(global::Umbraco.Cms.Core.Models.IMediaType copying, int containerId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMediaType global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.Copy(global::Umbraco.Cms.Core.Models.IMediaType original, string alias, string name, int parentId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMediaType global::Umbraco.Cms.Core.Services.IContentTypeBaseService<global::Umbraco.Cms.Core.Models.IMediaType>.Copy(global::Umbraco.Cms.Core.Models.IMediaType original, string alias, string name, global::Umbraco.Cms.Core.Models.IMediaType parent) => throw new global::System.NotSupportedException();
}
