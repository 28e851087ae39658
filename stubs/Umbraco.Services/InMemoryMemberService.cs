// Stand-in for Umbraco 13's MemberService (its member repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): members held as real Umbraco.Cms.Core Member
// objects in the shared in-memory store.
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;

namespace Stubs.Services;

public partial class InMemoryMemberService : InMemoryServiceBase
{
    public InMemoryMemberService(InMemoryUmbracoStore store, IEventAggregator eventAggregator)
        : base(store, eventAggregator)
    {
    }

    public IMember? GetById(int id) => Store.Get<IMember>(id);

    public IMember? GetByKey(Guid id) => Store.Get<IMember>(id);

    public bool Exists(int id) => GetById(id) != null;

    public bool Exists(string username) => GetByUsername(username) != null;

    public IMember? GetByEmail(string email)
        => Store.Find<IMember>(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));

    public IMember? GetByUsername(string? username)
        => Store.Find<IMember>(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));

    public IEnumerable<IMember> GetAllMembers(params int[] ids) => Store.All<IMember>(x => !HasIds(ids) || ids.Contains(x.Id));

    public IEnumerable<IMember> GetMembersByMemberType(string memberTypeAlias)
        => Store.All<IMember>(x => x.ContentType.Alias == memberTypeAlias);

    public IEnumerable<IMember> GetMembersByMemberType(int memberTypeId)
        => Store.All<IMember>(x => x.ContentTypeId == memberTypeId);

    /// <summary>Saves: MemberSavedNotification.</summary>
    public void Save(IMember entity) => Save(new[] { entity });

    public void Save(IEnumerable<IMember> entities)
    {
        var items = entities.ToList();
        foreach (var member in items)
        {
            Store.Save(member);
        }

        Publish(new MemberSavedNotification(items, new EventMessages()));
    }

    /// <summary>Deletes: MemberDeletedNotification.</summary>
    public void Delete(IMember membershipUser)
    {
        Store.Remove(membershipUser.Id);
        Publish(new MemberDeletedNotification(membershipUser, new EventMessages()));
    }
}
