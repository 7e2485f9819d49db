namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

/// <summary>A transfer's state.</summary>
internal enum RealtimeRegisterTransferState
{
    /// <summary>Still pending—not yet known complete or ended.</summary>
    Pending = 1,

    /// <summary>Completed successfully.</summary>
    Completed = 2,

    /// <summary>Ended without completing.</summary>
    Ended = 3,
}
