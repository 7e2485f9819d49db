namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>A DNS record inside a zone GET response / update request.</summary>
internal sealed record RealtimeRegisterZoneRecordWire(
    string Name, string Type, string Content, int? Ttl, int? Prio);
