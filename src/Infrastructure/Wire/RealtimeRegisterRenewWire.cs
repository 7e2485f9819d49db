using System;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>Body for POST /v2/domains/{domainName}/renew.</summary>
internal sealed record RealtimeRegisterRenewWire(int Period, DateTimeOffset? ExpiryDate);
