namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

/// <summary>The provisioning failure causes the Realtime Register surface distinguishes.</summary>
internal enum RealtimeRegisterFailure
{
    /// <summary>The object does not exist.</summary>
    NotFound = 1,

    /// <summary>The object already exists.</summary>
    ObjectExists = 2,

    /// <summary>The reseller's balance does not cover the order.</summary>
    InsufficientFunds = 3,

    /// <summary>The credential is wrong or inactive.</summary>
    AccessDenied = 4,

    /// <summary>The request itself is malformed.</summary>
    InvalidRequest = 5,

    /// <summary>A contact the operation references is invalid.</summary>
    ContactInvalid = 6,

    /// <summary>The domain is in the wrong state for the requested operation.</summary>
    StateConflict = 7,

    /// <summary>The TLD does not support the request.</summary>
    TldNotSupported = 8,

    /// <summary>An authorization code did not match.</summary>
    AuthCodeInvalid = 9,

    /// <summary>A billable action needs an acknowledgment.</summary>
    BillableAcknowledgmentNeeded = 10,
}
