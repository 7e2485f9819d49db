/*
 * Turns the API's domain and transfer-status replies into the host's records. Read is lenient:
 * malformed contact entries and null list items are dropped, and missing flags read as false.
 * ReadTransfer is strict: a reply without a process id, or without a direction of IN or OUT,
 * throws and names the operation.
 */
using System.Linq;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>Converts a registrar domain record into the host's registration noun.</summary>
internal static class RealtimeRegisterDomainReader
{
    /// <summary>
    /// These are the only two transfer directions the reply's Type may carry; any other value is
    /// refused.
    /// </summary>
    private const string Incoming = "IN";
    private const string Outgoing = "OUT";

    public static RealtimeRegisterDomainInfo Read(
        RealtimeRegisterDomainName domain,
        RealtimeRegisterDomainWire wire)
    {
        // A contact missing its role or its handle is skipped instead of failing the whole read.
        var contacts = (wire.Contacts ?? [])
            .Select(contact =>
                contact is { Role: not null, Handle: not null }
                    ? new RealtimeRegisterDomainContact(contact.Role, contact.Handle)
                    : null)
            .OfType<RealtimeRegisterDomainContact>()
            .ToList();

        // Each server is normalized where Normalize returns a value and kept as sent where it
        // returns null, so no nameserver is lost.
        var nameservers = (wire.Ns ?? [])
            .OfType<string>()
            .Select(server => RealtimeRegisterHostName.Normalize(server) ?? server)
            .ToList();

        // Absent autorenew or privacy flags read as false, and an empty auth code reads as none.
        return new RealtimeRegisterDomainInfo(
            domain,
            wire.Registrant,
            contacts,
            nameservers,
            (wire.Status ?? []).OfType<string>().ToList(),
            wire.AutoRenew ?? false,
            wire.PrivacyProtect ?? false,
            string.IsNullOrEmpty(wire.Authcode) ? null : wire.Authcode,
            wire.ExpiryDate);
    }

    public static RealtimeRegisterTransferInfo ReadTransfer(
        string operation,
        RealtimeRegisterTransferStatusWire wire)
    {
        var process = wire.ProcessId ?? throw new RealtimeRegisterUnexpectedReplyException(
            operation, "the transfer has no process id");
        // IN gives true and OUT gives false. Anything else, null included, throws.
        var incoming = wire.Type is Incoming or Outgoing
            ? wire.Type == Incoming
            : throw new RealtimeRegisterUnexpectedReplyException(operation, "the transfer has no documented direction");

        return new RealtimeRegisterTransferInfo(
            RealtimeRegisterStatusWords.TransferStateOf(wire.Status),
            incoming,
            process,
            wire.ExpiryDate);
    }
}
