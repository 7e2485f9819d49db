using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>
/// The registrar's standard error body, e.g. <c>{"Type":"ParametersError"}</c>.
/// </summary>
/// <param name="Type">Error classification, e.g. ParametersError, NotFoundError.</param>
internal sealed record RealtimeRegisterErrorWire(
    [property: JsonPropertyName("Type")] string Type);
