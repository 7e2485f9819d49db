/*
 * Immutable record of a domain transfer's status and type, with optional process id and expiry
 * date.
 */
using System;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

internal sealed record RealtimeRegisterTransferStatusWire(
    string DomainName, string Status, string Type,
    long? ProcessId, DateTimeOffset? ExpiryDate);
