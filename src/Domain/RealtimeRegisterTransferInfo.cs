using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>A transfer process, reduced to what the panel acts on.</summary>
internal sealed record RealtimeRegisterTransferInfo(
    Enums.RealtimeRegisterTransferState State,
    bool Incoming,
    long ProcessId,
    DateTimeOffset? ExpiresAt);
