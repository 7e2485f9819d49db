using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>Body for POST /v2/domains/{domainName}/zone/update — the full zone replacement.</summary>
internal sealed record RealtimeRegisterZoneUpdateWire(IReadOnlyList<RealtimeRegisterZoneRecordWire> Records);
