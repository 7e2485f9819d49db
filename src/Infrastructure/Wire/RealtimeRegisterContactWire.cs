using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>
/// A referenced contact as the backend names its fields: <c>AddressLine</c> is a list of
/// address lines, not one string. The split between the lines is the backend's to judge,
/// not this module's.
/// </summary>
internal sealed record RealtimeRegisterContactWire(string? Name, string? Organization, IReadOnlyList<string> AddressLine, string? PostalCode, string? City, string? State, string? Country, string? Email, string? Voice);
