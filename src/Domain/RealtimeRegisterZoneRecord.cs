/*
 * Describes one zone record; Ttl and Prio may be absent.
 */
namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

internal sealed record RealtimeRegisterZoneRecord(string Name, string Type, string Content, int? Ttl, int? Prio);
