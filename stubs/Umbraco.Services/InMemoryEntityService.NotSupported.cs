// Stand-in for Umbraco 13's EntityService: the IEntityService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryEntityService : global::Umbraco.Cms.Core.Services.IEntityService
{
    global::Umbraco.Cms.Core.Models.Entities.IEntitySlim global::Umbraco.Cms.Core.Services.IEntityService.Get<T>(int id) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Entities.IEntitySlim global::Umbraco.Cms.Core.Services.IEntityService.Get<T>(global::System.Guid key) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IEntitySlim> global::Umbraco.Cms.Core.Services.IEntityService.GetAll<T>() => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IEntitySlim> global::Umbraco.Cms.Core.Services.IEntityService.GetAll<T>(int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IEntitySlim> global::Umbraco.Cms.Core.Services.IEntityService.GetAll<T>(global::System.Guid[] keys) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IEntitySlim> global::Umbraco.Cms.Core.Services.IEntityService.GetPagedDescendants(global::System.Collections.Generic.IEnumerable<int> ids, global::Umbraco.Cms.Core.Models.UmbracoObjectTypes objectType, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> filter, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IEntitySlim> global::Umbraco.Cms.Core.Services.IEntityService.GetPagedDescendants(global::Umbraco.Cms.Core.Models.UmbracoObjectTypes objectType, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> filter, global::Umbraco.Cms.Core.Services.Ordering ordering, bool includeTrashed) => throw new global::System.NotSupportedException();

    global::System.Type global::Umbraco.Cms.Core.Services.IEntityService.GetEntityType(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.TreeEntityPath> global::Umbraco.Cms.Core.Services.IEntityService.GetAllPaths(global::Umbraco.Cms.Core.Models.UmbracoObjectTypes objectType, int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.TreeEntityPath> global::Umbraco.Cms.Core.Services.IEntityService.GetAllPaths(global::Umbraco.Cms.Core.Models.UmbracoObjectTypes objectType, global::System.Guid[] keys) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IEntityService.ReserveId(global::System.Guid key) => throw new global::System.NotSupportedException();
}
