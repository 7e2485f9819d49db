using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>A transfer process, reduced to what the panel acts on.</summary>
internal sealed record RealtimeRegisterTransferInfo(
    RealtimeRegisterTransferState State,
    bool Incoming,
    long ProcessId,
    DateTimeOffset? ExpiresAt);
