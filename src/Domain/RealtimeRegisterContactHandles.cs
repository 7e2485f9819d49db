using System.Linq;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

//Which handle plays which role: the domain's registrant and its admin, tech
//and billing contacts.
internal sealed record RealtimeRegisterContactHandles(
    string Registrant,
    string Admin,
    string Tech,
    string Billing)
{
    /// <summary>The three role contacts: admin, billing and tech.</summary>
    public IReadOnlyList<RealtimeRegisterDomainContact> RoleContacts() =>
    [
        new(RealtimeRegisterContactRoles.Admin, this.Admin),
        new(RealtimeRegisterContactRoles.Billing, this.Billing),
        new(RealtimeRegisterContactRoles.Tech, this.Tech),
    ];

    /// <summary>
    ///     Whether the domain is on these handles — its registrant, and
    ///     nothing else in the admin, billing or tech role.
    /// </summary>
    public bool AreHeldBy(RealtimeRegisterDomainInfo info)
    {
        // The registrant is compared as one handle. Each role is checked against the full contact
        // list, and roles other than these three are ignored.
        return info.Registrant == this.Registrant
               && RoleIs(info, RealtimeRegisterContactRoles.Admin, this.Admin)
               && RoleIs(info, RealtimeRegisterContactRoles.Billing, this.Billing)
               && RoleIs(info, RealtimeRegisterContactRoles.Tech, this.Tech);
    }

    //The role must hold exactly the one handle; more than one handle in it
    //does not count.
    private static bool RoleIs(RealtimeRegisterDomainInfo info, string role, string handle)
    {
        var inRole = info.Contacts
            .Where(contact => contact.Role == role)
            .Select(static contact => contact.Handle)
            .ToList();

        // A role with no handle, a second handle, or the same handle listed twice fails: ["h1",
        // "h1"] does not count as held by "h1".
        return inRole is [var only] && only == handle;
    }
}
