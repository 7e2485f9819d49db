using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>
///     The provider could not be reached, or answered with a status that leaves the result of the call unknown.
///     Whatever it did may already have happened.
/// </summary>
internal sealed class RealtimeRegisterUnavailableException(
    string operation,
    RealtimeRegisterUnavailableKind kind,
    int? status) : Exception(Describe(operation, status))
{
    /// <summary>Why the provider was not heard from.</summary>
    public RealtimeRegisterUnavailableKind Kind { get; } = kind;

    /// <summary>
    /// A null status means no HTTP answer at all. A code is named in the message, e.g. 503 gives
    /// "answered … with HTTP 503".
    /// </summary>
    private static string Describe(string operation, int? status) => status is { } code
        ? $"Realtime Register answered {operation} with HTTP {code} and the result is not known."
        : $"Realtime Register gave no answer to {operation} and the result is not known.";
}
