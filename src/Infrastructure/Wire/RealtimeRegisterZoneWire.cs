using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>Response of GET /v2/dns/zones/{domainName}.</summary>
internal sealed record RealtimeRegisterZoneWire(IReadOnlyList<RealtimeRegisterZoneRecordWire> Records);
