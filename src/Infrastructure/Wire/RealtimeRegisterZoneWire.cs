using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>Response of GET /v2/domains/{domainName}/zone.</summary>
internal sealed record RealtimeRegisterZoneWire(IReadOnlyList<RealtimeRegisterZoneRecordWire> Records);
