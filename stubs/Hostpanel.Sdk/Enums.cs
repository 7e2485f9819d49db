// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>How an operation ended.</summary>
public enum ResultOutcome
{
    Done,
    AlreadyDone,
    NotFound,
    Refused,
    NotSupported,
}

/// <summary>Why a registrar refused an operation.</summary>
public enum RegistrarRefusalReason
{
    RegistrarError,
    OperationFailed,
    Unauthorized,
    InvalidDomain,
    AlreadyRegistered,
    InsufficientFunds,
    TldUnavailable,
    AdditionalFieldsRequired,
    ContactRejected,
    RegistrantInvalid,
    InvalidNameservers,
    InvalidTransferCode,
    AuthorizationCodeInvalid,
    OrderRefused,
    InvalidRegistrationData,
    DnsZoneUnavailable,
}

public enum PanelConnectionOutcome
{
    Connected,
    InvalidConfiguration,
    AuthFailed,
    Unreachable,
}

public enum RegistrarAvailabilityReason
{
    Premium,
}

public enum RegistrarDnsRecordType
{
    A,
    Aaaa,
    Cname,
    Mx,
    Txt,
    Ns,
    Srv,
    Caa,
}

/// <summary>Why <c>PluginHttp</c> gave up on a call.</summary>
public enum PluginHttpFault
{
    Unreachable,
    TimedOut,
    ResponseTooLarge,
    WrongHost,
}
