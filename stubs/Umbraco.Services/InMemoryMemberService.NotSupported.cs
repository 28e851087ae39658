// Stand-in for Umbraco 13's MemberService: the IMemberService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryMemberService : global::Umbraco.Cms.Core.Services.IMemberService
{
    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetAll(long pageIndex, int pageSize, out long totalRecords, string orderBy, global::Umbraco.Cms.Core.Direction orderDirection, string memberTypeAlias, string filter) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetAll(long pageIndex, int pageSize, out long totalRecords, string orderBy, global::Umbraco.Cms.Core.Direction orderDirection, bool orderBySystemField, string memberTypeAlias, string filter) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMemberService.CreateMember(string username, string email, string name, string memberTypeAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMemberService.CreateMember(string username, string email, string name, global::Umbraco.Cms.Core.Models.IMemberType memberType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMemberService.CreateMemberWithIdentity(string username, string email, string name, string memberTypeAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMemberService.CreateMemberWithIdentity(string username, string email, string name, global::Umbraco.Cms.Core.Models.IMemberType memberType) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IMemberService.Count(string memberTypeAlias) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetMembersByGroup(string memberGroupName) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMemberService.DeleteMembersOfType(int memberTypeId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.FindMembersByDisplayName(string displayNameToMatch, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetMembersByPropertyValue(string propertyTypeAlias, string value, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetMembersByPropertyValue(string propertyTypeAlias, int value, global::Umbraco.Cms.Core.Persistence.Querying.ValuePropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetMembersByPropertyValue(string propertyTypeAlias, bool value) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMemberService.GetMembersByPropertyValue(string propertyTypeAlias, global::System.DateTime value, global::Umbraco.Cms.Core.Persistence.Querying.ValuePropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMembershipMemberService.CreateMemberWithIdentity(string username, string email, global::Umbraco.Cms.Core.Models.IMemberType memberType) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.GetCount(global::Umbraco.Cms.Core.Models.Membership.MemberCountType countType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.CreateWithIdentity(string username, string email, string passwordValue, string memberTypeAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.CreateWithIdentity(string username, string email, string passwordValue, string memberTypeAlias, bool isApproved) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.IMember global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.GetByProviderKey(object id) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.FindByEmail(string emailStringToMatch, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.FindByUsername(string login, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.IMember>.GetAll(long pageIndex, int pageSize, out long totalRecords) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.AddRole(string roleName) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMemberGroup> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetAllRoles() => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<string> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetAllRoles(int memberId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<string> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetAllRoles(string username) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<int> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetAllRolesIds() => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<int> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetAllRolesIds(int memberId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<int> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetAllRolesIds(string username) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.GetMembersInRole(string roleName) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.IMember> global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.FindMembersInRole(string roleName, string usernameToMatch, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.DeleteRole(string roleName, bool throwIfBeingUsed) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.AssignRole(string username, string roleName) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.AssignRoles(string[] usernames, string[] roleNames) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.DissociateRole(string username, string roleName) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.DissociateRoles(string[] usernames, string[] roleNames) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.AssignRole(int memberId, string roleName) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.AssignRoles(int[] memberIds, string[] roleNames) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.DissociateRole(int memberId, string roleName) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.DissociateRoles(int[] memberIds, string[] roleNames) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.ReplaceRoles(string[] usernames, string[] roleNames) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipRoleService<global::Umbraco.Cms.Core.Models.IMember>.ReplaceRoles(int[] memberIds, string[] roleNames) => throw new global::System.NotSupportedException();
}
