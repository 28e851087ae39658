// Stand-in for Umbraco 13's UserService (its user repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): back-office users held as real
// Umbraco.Cms.Core User objects in the shared in-memory store, starting with the one
// administrator (Constants.Security.SuperUserId) that an Umbraco install creates.
using Microsoft.Extensions.Options;
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models.Membership;
using Umbraco.Cms.Core.Notifications;

namespace Stubs.Services;

public partial class InMemoryUserService : InMemoryServiceBase
{
    /// <summary>
    ///  Adds the administrator (id -1, in the "admin" group) unless the store has it; its name and
    ///  email come from the unattended-install settings (Umbraco:CMS:Unattended), as they do for a
    ///  real unattended install, else "Administrator" / "admin@localhost".
    /// </summary>
    public InMemoryUserService(InMemoryUmbracoStore store, IEventAggregator eventAggregator, IOptions<GlobalSettings> globalSettings, IOptions<UnattendedSettings> unattendedSettings)
        : base(store, eventAggregator)
    {
        if (Store.Get<IUser>(Constants.Security.SuperUserId) == null)
        {
            var unattended = unattendedSettings.Value;
            var name = string.IsNullOrWhiteSpace(unattended.UnattendedUserName) ? "Administrator" : unattended.UnattendedUserName;
            var email = string.IsNullOrWhiteSpace(unattended.UnattendedUserEmail) ? "admin@localhost" : unattended.UnattendedUserEmail;
            var adminGroup = new ReadOnlyUserGroup(1, "Administrators", "icon-medal", Constants.System.Root, Constants.System.Root, Constants.Security.AdminGroupAlias, [], AdminSections, [], true);
            var admin = new User(globalSettings.Value, Constants.Security.SuperUserId, name, email, email, string.Empty, null, [adminGroup], [Constants.System.Root], [Constants.System.Root])
            {
                IsApproved = true,
            };
            Store.Save(admin);
        }
    }

    private static readonly string[] AdminSections =
    [
        Constants.Applications.Content, Constants.Applications.Media, Constants.Applications.Settings,
        Constants.Applications.Packages, Constants.Applications.Users, Constants.Applications.Members,
        Constants.Applications.Translation,
    ];

    public IUser? GetUserById(int id) => Store.Get<IUser>(id);

    public IEnumerable<IUser> GetUsersById(params int[]? ids) => Store.All<IUser>(x => !HasIds(ids) || ids!.Contains(x.Id));

    public IUser? GetByEmail(string email)
        => Store.Find<IUser>(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));

    public IUser? GetByUsername(string? username)
        => Store.Find<IUser>(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));

    public bool Exists(string username) => GetByUsername(username) != null;

    /// <summary>Saves: UserSavedNotification.</summary>
    public void Save(IUser entity)
    {
        Store.Save(entity);
        Publish(new UserSavedNotification(entity, new EventMessages()));
    }

    /// <summary>Deletes: UserDeletedNotification.</summary>
    public void Delete(IUser membershipUser)
    {
        Store.Remove(membershipUser.Id);
        Publish(new UserDeletedNotification(membershipUser, new EventMessages()));
    }
}
