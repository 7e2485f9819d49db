/*
 * Maps a refused call to the failure the host acts on, first by HTTP status and, for 400, by the
 * type the API named. absenceIsKnown decides whether a missing object counts as a failure: only
 * when it is set do 404 and ObjectDoesNotExist become NotFound. A null result means nothing is
 * raised, which covers a 404 without absenceIsKnown and every status other than 400, 401, 403 and
 * 404.
 */
using System.Net;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;

/// <summary>Types the API gives a refused request.</summary>
/// <remarks>Only the ones that shape an answer the host acts on.</remarks>
internal static class RealtimeRegisterFailures
{
    /// <summary>
    /// Each value must match the API's type text exactly, since the switch compares whole strings.
    /// Some carry an Exception or Error suffix and some do not.
    /// </summary>
    public const string ObjectDoesNotExist = "ObjectDoesNotExist";
    public const string ObjectExists = "ObjectExists";
    public const string InsufficientCredit = "InsufficientCreditException";
    public const string NoContract = "NoContractException";
    public const string UnsupportedTld = "UnsupportedTld";
    public const string AuthCodeInvalid = "AuthCodeInvalidError";
    public const string ObjectStatusProhibitsOperation = "ObjectStatusProhibitsOperation";
    public const string ContactUpdateValidation = "ContactUpdateValidationError";
    public const string BillableAcknowledgmentNeeded = "BillableAcknowledgmentNeededException";

    /// <summary>The failure a refused call tells the host, or nothing to raise.</summary>
    public static RealtimeRegisterFailure? Classify(RealtimeRegisterError error, bool absenceIsKnown) =>
        error.Status switch
        {
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => RealtimeRegisterFailure.AccessDenied,
            HttpStatusCode.NotFound when absenceIsKnown => RealtimeRegisterFailure.NotFound,
            HttpStatusCode.NotFound => null,
            HttpStatusCode.BadRequest => ClassifyBadRequest(error.Type, absenceIsKnown),
            _ => null,
        };

    /// <summary>
    /// Every 400 yields a failure. An unlisted type, a null type, or ObjectDoesNotExist without
    /// absenceIsKnown all fall to InvalidRequest. NoContract counts as access denied, the same as
    /// 401 and 403.
    /// </summary>
    private static RealtimeRegisterFailure ClassifyBadRequest(string? type, bool absenceIsKnown) => type switch
    {
        ObjectDoesNotExist when absenceIsKnown => RealtimeRegisterFailure.NotFound,
        ObjectExists => RealtimeRegisterFailure.ObjectExists,
        InsufficientCredit => RealtimeRegisterFailure.InsufficientFunds,
        NoContract => RealtimeRegisterFailure.AccessDenied,
        UnsupportedTld => RealtimeRegisterFailure.TldNotSupported,
        AuthCodeInvalid => RealtimeRegisterFailure.AuthCodeInvalid,
        ObjectStatusProhibitsOperation => RealtimeRegisterFailure.StateConflict,
        ContactUpdateValidation => RealtimeRegisterFailure.ContactInvalid,
        BillableAcknowledgmentNeeded => RealtimeRegisterFailure.BillableAcknowledgmentNeeded,
        _ => RealtimeRegisterFailure.InvalidRequest,
    };
}
