using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

/// <summary>
/// The mapping from the client's failure (named in
/// <see cref="RealtimeRegisterFailure"/>) to what a registrar operation returns — by
/// shape (a refused result / a not-found value / an operation refusal), by refusal
/// reason, or both. What each failure means is on
/// <see cref="RealtimeRegisterFailure"/>, not re-stated per operation.
/// </summary>
internal static class RealtimeRegisterOutcomes
{
    /// <summary>The refusal reason for a failure the hoster must act on.</summary>
    public static RegistrarRefusalReason ReasonOf(
        RealtimeRegisterFailure failure, RegistrarRefusalReason whenInvalid) => failure switch
        {
            RealtimeRegisterFailure.ObjectExists => RegistrarRefusalReason.AlreadyRegistered,
            RealtimeRegisterFailure.InsufficientFunds => RegistrarRefusalReason.InsufficientFunds,
            RealtimeRegisterFailure.AccessDenied => RegistrarRefusalReason.Unauthorized,
            RealtimeRegisterFailure.InvalidRequest => whenInvalid,
            RealtimeRegisterFailure.ContactInvalid => RegistrarRefusalReason.RegistrantInvalid,
            RealtimeRegisterFailure.TldNotSupported => RegistrarRefusalReason.TldUnavailable,
            RealtimeRegisterFailure.AuthCodeInvalid => RegistrarRefusalReason.AuthorizationCodeInvalid,
            // a state the registry won't move the domain out of, and a billable act nobody acknowledged
            RealtimeRegisterFailure.StateConflict
                or RealtimeRegisterFailure.BillableAcknowledgmentNeeded
                or RealtimeRegisterFailure.NotFound => RegistrarRefusalReason.OperationFailed,
            _ => throw new ArgumentOutOfRangeException(nameof(failure), failure,
                "Not a Realtime Register failure."),
        };

    /// <summary>An operation that <b>returns</b> a value: what the client failed with is the refusal.</summary>
    public static ValueResult<T, RegistrarRefusalReason> Refused<T>(
        RealtimeRegisterFailure failure, RegistrarRefusalReason whenInvalid) where T : class
        => ValueResult<T, RegistrarRefusalReason>.Refused(ReasonOf(failure, whenInvalid));

    /// <summary>As <see cref="Refused{T}"/>, except "it does not exist" is simply nothing.</summary>
    public static ValueResult<T, RegistrarRefusalReason> ValueFailure<T>(
        RealtimeRegisterFailure failure, RegistrarRefusalReason whenInvalid) where T : class
        => failure == RealtimeRegisterFailure.NotFound
            ? ValueResult<T, RegistrarRefusalReason>.NotFound()
            : Refused<T>(failure, whenInvalid);

    /// <summary>An operation that returns nothing: "it does not exist" is not found, anything else a refusal.</summary>
    public static OperationResult<RegistrarRefusalReason> ActionFailure(
        RealtimeRegisterFailure failure, RegistrarRefusalReason whenInvalid)
        => failure == RealtimeRegisterFailure.NotFound
            ? OperationResult<RegistrarRefusalReason>.NotFound()
            : OperationResult<RegistrarRefusalReason>.Refused(ReasonOf(failure, whenInvalid));

    /// <summary>Denied before any call — there is no account to ask.</summary>
    public static ValueResult<T, RegistrarRefusalReason> Denied<T>() where T : class
        => ValueResult<T, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.Unauthorized);
}
