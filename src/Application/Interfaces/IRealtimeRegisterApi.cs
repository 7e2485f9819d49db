/*
 * Declares the Realtime Register calls the plugin's registrar operations go through. Each call
 * takes the RealtimeRegisterConnection to use and a CancellationToken, so the connection is picked
 * per call instead of being held by the interface. Calls that yield data return the generic reply
 * that carries it, and calls that only act return the plain reply.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;

/// <summary>
/// The Realtime Register API calls the plugin's registrar operations are built on.
/// Every call returns a <see cref="RealtimeRegisterReply"/> or <see cref="RealtimeRegisterReply{T}"/> describing the outcome.
/// </summary>
internal interface IRealtimeRegisterApi
{
    /// <summary>
    /// Reads a domain's details as RealtimeRegisterDomainInfo, keyed by a
    /// RealtimeRegisterDomainName value rather than a raw string.
    /// </summary>
    Task<RealtimeRegisterReply<RealtimeRegisterDomainInfo>> GetDomainAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, CancellationToken ct);

    /// <summary>Probes a domain's availability.</summary>
    Task<RealtimeRegisterReply<RegistrarAvailability>> CheckAvailabilityAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, CancellationToken ct);
    /// <summary>
    /// Creates a contact from the given value and returns only the outcome, with no payload.
    /// </summary>
    Task<RealtimeRegisterReply> CreateContactAsync(RealtimeRegisterConnection connection, RealtimeRegisterContact contact, CancellationToken ct);
    /// <summary>
    /// Looks a contact up by its string handle, whereas the domain calls take a
    /// RealtimeRegisterDomainName.
    /// </summary>
    Task<RealtimeRegisterReply<RealtimeRegisterContact>> GetContactAsync(RealtimeRegisterConnection connection, string handle, CancellationToken ct);
    /// <summary>
    /// Register, transfer and renew all return the same RealtimeRegisterOrderResult type, so
    /// callers can treat the three orders alike.
    /// </summary>
    Task<RealtimeRegisterReply<RealtimeRegisterOrderResult>> RegisterAsync(RealtimeRegisterConnection connection, RealtimeRegisterRegistration registration, CancellationToken ct);

    /// <summary>Reads a transfer's state.</summary>
    Task<RealtimeRegisterReply<RealtimeRegisterTransferInfo>> GetTransferAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, CancellationToken ct);
    Task<RealtimeRegisterReply<RealtimeRegisterOrderResult>> TransferAsync(RealtimeRegisterConnection connection, RealtimeRegisterTransfer transfer, CancellationToken ct);
    /// <summary>
    /// Renews for a number of months; currentExpiry is nullable, so a caller that does not know the
    /// expiry passes null.
    /// </summary>
    Task<RealtimeRegisterReply<RealtimeRegisterOrderResult>> RenewAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, int months, DateTimeOffset? currentExpiry, CancellationToken ct);
    /// <summary>
    /// Applies a RealtimeRegisterDomainChange to an existing domain and returns no payload.
    /// </summary>
    Task<RealtimeRegisterReply> UpdateDomainAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, RealtimeRegisterDomainChange change, CancellationToken ct);

    /// <summary>
    /// Reads a domain's zone as a read-only list of RealtimeRegisterZoneRecord values.
    /// </summary>
    Task<RealtimeRegisterReply<IReadOnlyList<RealtimeRegisterZoneRecord>>> GetZoneRecordsAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, CancellationToken ct);
    /// <summary>
    /// Sends a list of zone records in the same shape GetZoneRecordsAsync returns.
    /// </summary>
    Task<RealtimeRegisterReply> UpdateZoneRecordsAsync(RealtimeRegisterConnection connection, RealtimeRegisterDomainName domain, IReadOnlyList<RealtimeRegisterZoneRecord> records, CancellationToken ct);
    /// <summary>
    /// Cancels a process identified by a numeric id rather than by domain.
    /// </summary>
    Task<RealtimeRegisterReply> CancelProcessAsync(RealtimeRegisterConnection connection, long processId, CancellationToken ct);

    /// <summary>The connection probe.</summary>
    Task<RealtimeRegisterReply> ProbeAsync(RealtimeRegisterConnection connection, CancellationToken ct);
}
