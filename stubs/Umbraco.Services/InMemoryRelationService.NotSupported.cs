// Stand-in for Umbraco 13's RelationService: the IRelationService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryRelationService : global::Umbraco.Cms.Core.Services.IRelationService
{
    global::Umbraco.Cms.Core.Models.IRelation global::Umbraco.Cms.Core.Services.IRelationService.GetById(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetAllRelations(int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetAllRelationsByRelationType(global::Umbraco.Cms.Core.Models.IRelationType relationType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetAllRelationsByRelationType(int relationTypeId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByParentId(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByParentId(int id, string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByParent(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity parent) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByParent(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity parent, string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByChildId(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByChildId(int id, string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByChild(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity child) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByChild(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity child, string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByParentOrChildId(int id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByParentOrChildId(int id, string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IRelation global::Umbraco.Cms.Core.Services.IRelationService.GetByParentAndChildId(int parentId, int childId, global::Umbraco.Cms.Core.Models.IRelationType relationType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByRelationTypeName(string relationTypeName) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByRelationTypeAlias(string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetByRelationTypeId(int relationTypeId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> global::Umbraco.Cms.Core.Services.IRelationService.GetPagedByRelationTypeId(int relationTypeId, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Services.Ordering ordering) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity global::Umbraco.Cms.Core.Services.IRelationService.GetChildEntityFromRelation(global::Umbraco.Cms.Core.Models.IRelation relation) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity global::Umbraco.Cms.Core.Services.IRelationService.GetParentEntityFromRelation(global::Umbraco.Cms.Core.Models.IRelation relation) => throw new global::System.NotSupportedException();

    global::System.Tuple<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity, global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> global::Umbraco.Cms.Core.Services.IRelationService.GetEntitiesFromRelation(global::Umbraco.Cms.Core.Models.IRelation relation) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> global::Umbraco.Cms.Core.Services.IRelationService.GetChildEntitiesFromRelations(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> relations) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> global::Umbraco.Cms.Core.Services.IRelationService.GetParentEntitiesFromRelations(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> relations) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> global::Umbraco.Cms.Core.Services.IRelationService.GetPagedParentEntitiesByChildId(int id, long pageIndex, int pageSize, out long totalChildren, global::Umbraco.Cms.Core.Models.UmbracoObjectTypes[] entityTypes) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity> global::Umbraco.Cms.Core.Services.IRelationService.GetPagedChildEntitiesByParentId(int id, long pageIndex, int pageSize, out long totalChildren, global::Umbraco.Cms.Core.Models.UmbracoObjectTypes[] entityTypes) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::System.Tuple<global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity, global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity>> global::Umbraco.Cms.Core.Services.IRelationService.GetEntitiesFromRelations(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> relations) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IRelation global::Umbraco.Cms.Core.Services.IRelationService.Relate(int parentId, int childId, global::Umbraco.Cms.Core.Models.IRelationType relationType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IRelation global::Umbraco.Cms.Core.Services.IRelationService.Relate(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity parent, global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity child, global::Umbraco.Cms.Core.Models.IRelationType relationType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IRelation global::Umbraco.Cms.Core.Services.IRelationService.Relate(int parentId, int childId, string relationTypeAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IRelation global::Umbraco.Cms.Core.Services.IRelationService.Relate(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity parent, global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity child, string relationTypeAlias) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IRelationService.HasRelations(global::Umbraco.Cms.Core.Models.IRelationType relationType) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IRelationService.IsRelated(int id) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IRelationService.AreRelated(int parentId, int childId) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IRelationService.AreRelated(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity parent, global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity child) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IRelationService.AreRelated(global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity parent, global::Umbraco.Cms.Core.Models.Entities.IUmbracoEntity child, string relationTypeAlias) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IRelationService.AreRelated(int parentId, int childId, string relationTypeAlias) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IRelationService.Save(global::Umbraco.Cms.Core.Models.IRelation relation) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IRelationService.Save(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IRelation> relations) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IRelationService.Delete(global::Umbraco.Cms.Core.Models.IRelation relation) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IRelationService.DeleteRelationsOfType(global::Umbraco.Cms.Core.Models.IRelationType relationType) => throw new global::System.NotSupportedException();
}
