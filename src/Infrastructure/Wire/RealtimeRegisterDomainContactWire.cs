using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>
/// One per-domain contact entry on a domain body: a role and the handle of
/// the contact filling it.
/// </summary>
/// <param name="Role">Contact role.</param>
/// <param name="Handle">Handle of the contact.</param>
internal sealed record RealtimeRegisterDomainContactWire(
    [property: JsonPropertyName("Role")] string Role,
    [property: JsonPropertyName("Handle")] string Handle);
