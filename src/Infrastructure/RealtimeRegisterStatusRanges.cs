using System.Net;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;

/// <summary>
/// The bounds of what each status means here, by itself.
/// </summary>
internal static class RealtimeRegisterStatusRanges
{
    private const int FirstSuccess = 200;
    private const int FirstRedirect = 300;
    /// <summary>
    /// There is no upper bound, so any code from 500 up, including nonstandard ones above 599,
    /// counts as a server error.
    /// </summary>
    private const int FirstServerError = 500;

    /// <summary>A status in 200–299; anything else is either absence or an error, decided per operation.</summary>
    public static bool IsSuccess(HttpStatusCode status)
    {
        var code = (int)status;
        // Half-open range: 299 is a success, while 300 and 1xx are not.
        return code >= FirstSuccess && code < FirstRedirect;
    }

    /// <summary>
    /// A backend that refuses or fails a request whose outcome it may not have; a status
    /// below 500 is either an answer a caller can act on or an incomplete client.
    /// </summary>
    public static bool IsServerError(HttpStatusCode status) => (int)status >= FirstServerError;
}
