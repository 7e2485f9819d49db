/*
 * Converts contacts both ways between the domain record and the API's wire form. Outgoing, every
 * field is copied and the address lines go into a new collection. Incoming, the reply is checked
 * for its required members before anything is built, and empty optional text becomes null.
 */
using System.Linq;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>Converts between a <see cref="RealtimeRegisterContact"/> and the API's contact representation.</summary>
internal static class RealtimeRegisterContactMapper
{
    /// <summary>
    /// The collection expression copies the address lines, so the wire object does not share the
    /// contact's list.
    /// </summary>
    public static RealtimeRegisterContactWire ToWire(RealtimeRegisterContact contact) => new(
        contact.Name,
        contact.Organization,
        [.. contact.AddressLines],
        contact.PostalCode,
        contact.City,
        contact.State,
        contact.Country,
        contact.Email,
        contact.Voice);

    public static RealtimeRegisterContact FromWire(string operation, RealtimeRegisterContactWire wire)
    {
        // Only Organization, State and AddressLine may be absent. Any other missing member makes
        // the reply unusable as a contact, and operation names the call in the error.
        if (wire.Name is null || wire.PostalCode is null || wire.City is null || wire.Country is null
            || wire.Email is null || wire.Voice is null)
        {
            throw new RealtimeRegisterUnexpectedReplyException(operation, "the contact misses a required member");
        }

        // Null entries in the address lines are dropped and a missing list gives none. An empty
        // organization or state becomes null, so empty and absent read the same.
        return new RealtimeRegisterContact(
            wire.Name,
            string.IsNullOrEmpty(wire.Organization) ? null : wire.Organization,
            [.. (wire.AddressLine ?? []).OfType<string>()],
            wire.PostalCode,
            wire.City,
            string.IsNullOrEmpty(wire.State) ? null : wire.State,
            wire.Country,
            wire.Email,
            wire.Voice);
    }
}
