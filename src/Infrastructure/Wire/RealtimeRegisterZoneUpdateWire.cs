using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>Body for PUT /v2/dns/zones/{domainName} — the full zone replacement.</summary>
internal sealed record RealtimeRegisterZoneUpdateWire(IReadOnlyList<RealtimeRegisterZoneRecordWire> Records);
