namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

/// <summary>The transport-level unavailability causes the Realtime Register surface distinguishes.</summary>
internal enum RealtimeRegisterUnavailableKind
{
    /// <summary>Rate limited.</summary>
    RateLimited = 1,

    /// <summary>HTTP 5xx.</summary>
    ServerError = 2,

    /// <summary>The call exceeded its timeout.</summary>
    Timeout = 3,

    /// <summary>The API host could not be reached.</summary>
    Unreachable = 4,
}
