/*
 * Immutable record pairing a domain name with an optional expiry date.
 */
using System;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

internal sealed record RealtimeRegisterOrderWire(string DomainName, DateTimeOffset? ExpiryDate);
