// Stand-in for Umbraco 13's UserService: the IUserService members that nothing here calls.
// Generated from the interface by reflection; each one throws NotSupportedException.
#nullable disable

namespace Stubs.Services;

public partial class InMemoryUserService : global::Umbraco.Cms.Core.Services.IUserService
{
    global::System.Guid global::Umbraco.Cms.Core.Services.IUserService.CreateLoginSession(int userId, string requestingIpAddress) => throw new global::System.NotSupportedException();

    bool global::Umbraco.Cms.Core.Services.IUserService.ValidateLoginSession(int userId, global::System.Guid sessionId) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.ClearLoginSession(global::System.Guid sessionId) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IUserService.ClearLoginSessions(int userId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IDictionary<global::Umbraco.Cms.Core.Models.Membership.UserState, int> global::Umbraco.Cms.Core.Services.IUserService.GetUserStates() => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IUserService.GetAll(long pageIndex, int pageSize, out long totalRecords, string orderBy, global::Umbraco.Cms.Core.Direction orderDirection, global::Umbraco.Cms.Core.Models.Membership.UserState[] userState, string[] includeUserGroups, string[] excludeUserGroups, global::Umbraco.Cms.Core.Persistence.Querying.IQuery<global::Umbraco.Cms.Core.Models.Membership.IUser> filter) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IUserService.GetAll(long pageIndex, int pageSize, out long totalRecords, string orderBy, global::Umbraco.Cms.Core.Direction orderDirection, global::Umbraco.Cms.Core.Models.Membership.UserState[] userState, string[] userGroups, string filter) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.Delete(global::Umbraco.Cms.Core.Models.Membership.IUser user, bool deletePermanently) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IProfile global::Umbraco.Cms.Core.Services.IUserService.GetProfileById(int id) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IProfile global::Umbraco.Cms.Core.Services.IUserService.GetProfileByUserName(string username) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.DeleteSectionFromAllUserGroups(string sectionAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.EntityPermissionCollection global::Umbraco.Cms.Core.Services.IUserService.GetPermissions(global::Umbraco.Cms.Core.Models.Membership.IUser user, int[] nodeIds) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.EntityPermissionCollection global::Umbraco.Cms.Core.Services.IUserService.GetPermissions(global::Umbraco.Cms.Core.Models.Membership.IUserGroup[] groups, bool fallbackToDefaultPermissions, int[] nodeIds) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.EntityPermissionSet global::Umbraco.Cms.Core.Services.IUserService.GetPermissionsForPath(global::Umbraco.Cms.Core.Models.Membership.IUser user, string path) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.EntityPermissionSet global::Umbraco.Cms.Core.Services.IUserService.GetPermissionsForPath(global::Umbraco.Cms.Core.Models.Membership.IUserGroup[] groups, string path, bool fallbackToDefaultPermissions) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.ReplaceUserGroupPermissions(int groupId, global::System.Collections.Generic.IEnumerable<char> permissions, int[] entityIds) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.AssignUserGroupPermission(int groupId, char permission, int[] entityIds) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IUserService.GetAllInGroup(int? groupId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IUserService.GetAllNotInGroup(int groupId) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IUserService.GetNextUsers(int id, int count) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUserGroup> global::Umbraco.Cms.Core.Services.IUserService.GetAllUserGroups(int[] ids) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUserGroup> global::Umbraco.Cms.Core.Services.IUserService.GetUserGroupsByAlias(string[] alias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IUserGroup global::Umbraco.Cms.Core.Services.IUserService.GetUserGroupByAlias(string name) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IUserGroup global::Umbraco.Cms.Core.Services.IUserService.GetUserGroupById(int id) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.Save(global::Umbraco.Cms.Core.Models.Membership.IUserGroup userGroup, int[] userIds) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IUserService.DeleteUserGroup(global::Umbraco.Cms.Core.Models.Membership.IUserGroup userGroup) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IUser global::Umbraco.Cms.Core.Services.IMembershipUserService.CreateUserWithIdentity(string username, string email) => throw new global::System.NotSupportedException();

    int global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.GetCount(global::Umbraco.Cms.Core.Models.Membership.MemberCountType countType) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IUser global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.CreateWithIdentity(string username, string email, string passwordValue, string memberTypeAlias) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IUser global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.CreateWithIdentity(string username, string email, string passwordValue, string memberTypeAlias, bool isApproved) => throw new global::System.NotSupportedException();

    global::Umbraco.Cms.Core.Models.Membership.IUser global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.GetByProviderKey(object id) => throw new global::System.NotSupportedException();

    void global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.Save(global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> entities) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.FindByEmail(string emailStringToMatch, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.FindByUsername(string login, long pageIndex, int pageSize, out long totalRecords, global::Umbraco.Cms.Core.Persistence.Querying.StringPropertyMatchType matchType) => throw new global::System.NotSupportedException();

    global::System.Collections.Generic.IEnumerable<global::Umbraco.Cms.Core.Models.Membership.IUser> global::Umbraco.Cms.Core.Services.IMembershipMemberService<global::Umbraco.Cms.Core.Models.Membership.IUser>.GetAll(long pageIndex, int pageSize, out long totalRecords) => throw new global::System.NotSupportedException();
}
