/*
 * Builds the create, transfer and update request bodies from the registrar's domain records. All
 * three turn the contact handles into role and handle pairs through one shared helper. Create and
 * transfer always send a contact list, while update sends a registrant and contacts only when the
 * change carries handles.
 */
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>Maps the registrar's domain nouns onto the request bodies the API asks for.</summary>
internal static class RealtimeRegisterBodyMapper
{
    /// <summary>
    /// A registration with no nameservers passes null in place of an empty list.
    /// </summary>
    public static RealtimeRegisterCreateWire Create(string customer, RealtimeRegisterRegistration registration) => new(
        customer,
        registration.Handles.Registrant,
        registration.Months,
        registration.AutoRenew,
        registration.Privacy,
        registration.Nameservers.Count > 0 ? registration.Nameservers : null,
        Contacts(registration.Handles));

    public static RealtimeRegisterTransferWire Transfer(string customer, RealtimeRegisterTransfer transfer) => new(
        customer,
        transfer.Handles.Registrant,
        transfer.AuthCode,
        transfer.Months,
        transfer.Privacy,
        Contacts(transfer.Handles));

    /// <summary>
    /// Every member goes through as the change holds it, so a null field stays null. Registrant and
    /// contacts both come from Handles, and a change without handles leaves both null.
    /// </summary>
    public static RealtimeRegisterDomainUpdateWire Update(RealtimeRegisterDomainChange change) => new(
        change.Nameservers,
        change.AutoRenew,
        change.Privacy,
        change.Statuses,
        change.Handles?.Registrant,
        change.Handles is { } handles ? Contacts(handles) : null);

    /// <summary>
    /// Flattens the handles into one wire entry for each role contact that RoleContacts yields, in
    /// the order it yields them.
    /// </summary>
    private static IReadOnlyList<RealtimeRegisterDomainContactWire> Contacts(RealtimeRegisterContactHandles handles) =>
        handles.RoleContacts()
            .Select(contact => new RealtimeRegisterDomainContactWire(contact.Role, contact.Handle))
            .ToList();
}
