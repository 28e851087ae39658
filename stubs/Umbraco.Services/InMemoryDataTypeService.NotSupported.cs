// Stand-in for Umbraco 13's DataTypeService: the IDataTypeService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryDataTypeService : global::Umbraco.Cms.Core.Services.IDataTypeService
{
    global::System.Collections.Generic.IReadOnlyDictionary<global::Umbraco.Cms.Core.Udi, global::System.Collections.Generic.IEnumerable<string>> global::Umbraco.Cms.Core.Services.IDataTypeService.GetReferences(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IDataTypeService.GetContainers(string folderName, int level) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.EntityContainer> global::Umbraco.Cms.Core.Services.IDataTypeService.GetContainers(global::Umbraco.Cms.Core.Models.IDataType dataType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.OperationResultType, global::Umbraco.Cms.Core.Models.EntityContainer>> global::Umbraco.Cms.Core.Services.IDataTypeService.RenameContainer(int id, string name, int userId) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Attempt<global::Umbraco.Cms.Core.Services.OperationResult<global::Umbraco.Cms.Core.Services.MoveOperationStatusType>> global::Umbraco.Cms.Core.Services.IDataTypeService.Move(global::Umbraco.Cms.Core.Models.IDataType toMove, int parentId) => throw new global::System.NotSupportedException();
}
