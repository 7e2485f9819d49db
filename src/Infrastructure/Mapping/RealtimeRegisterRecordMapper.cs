/*
 * Converts DNS zone records between the domain form and the wire form. Reading checks the required
 * members, and writing copies every member.
 */
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>Converts between a <see cref="RealtimeRegisterZoneRecord"/> and the API's record shape.</summary>
internal static class RealtimeRegisterRecordMapper
{
    public static RealtimeRegisterZoneRecord FromWire(string operation, RealtimeRegisterZoneRecordWire wire)
    {
        // Name, type and content are required. TTL and priority pass through unchecked.
        if (wire.Name is null || wire.Type is null || wire.Content is null)
        {
            throw new RealtimeRegisterUnexpectedReplyException(operation, "a record misses a required member");
        }

        return new RealtimeRegisterZoneRecord(wire.Name, wire.Type, wire.Content, wire.Ttl, wire.Prio);
    }

    /// <summary>
    /// Writing needs no check, because the domain record is passed across member for member.
    /// </summary>
    public static RealtimeRegisterZoneRecordWire ToWire(RealtimeRegisterZoneRecord record) => new(
        record.Name,
        record.Type,
        record.Content,
        record.Ttl,
        record.Prio);
}
