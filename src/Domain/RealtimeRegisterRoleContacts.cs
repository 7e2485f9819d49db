using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>The contacts of the four roles (registrant, admin, tech, billing) of a registrar call.</summary>
internal sealed record RealtimeRegisterRoleContacts(
    RealtimeRegisterContact Registrant,
    RealtimeRegisterContact Admin,
    RealtimeRegisterContact Tech,
    RealtimeRegisterContact Billing)
{
    /// <summary>
    ///     The contact set of a registrar call, or <see langword="null" /> when any role's contact is refused;
    ///     a role without its own contact falls back to the registrant.
    /// </summary>
    public static RealtimeRegisterRoleContacts? TryOf(RegistrarContact registrant, RegistrarRoleContacts roles)
    {
        // All four roles are converted before any check, so TryFrom runs for each role even when
        // the registrant is already refused.
        var registrantContact = RealtimeRegisterContact.TryFrom(registrant);
        var admin = RealtimeRegisterContact.TryFrom(roles.AdminOr(registrant));
        var tech = RealtimeRegisterContact.TryFrom(roles.TechnicalOr(registrant));
        var billing = RealtimeRegisterContact.TryFrom(roles.BillingOr(registrant));
        // One refused role drops the whole set. A partial set is never returned.
        return registrantContact is { } && admin is { } && tech is { } && billing is { }
            ? new RealtimeRegisterRoleContacts(registrantContact, admin, tech, billing)
            : null;
    }

    /// <summary>The four contacts, deduplicated by handle in role order — what registry-side creation runs over.</summary>
    public IReadOnlyList<RealtimeRegisterContact> Distinct() =>
        new[] { Registrant, Admin, Tech, Billing }
            .DistinctBy(contact => contact.Handle, StringComparer.Ordinal)
            .ToList();

    /// <summary>
    /// Handles stay in role order with duplicates kept, unlike Distinct, so every role gets a
    /// handle even when roles share a contact.
    /// </summary>
    public RealtimeRegisterContactHandles Handles() =>
        new(Registrant.Handle, Admin.Handle, Tech.Handle, Billing.Handle);
}
