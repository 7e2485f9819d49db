using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Http;
using Hostpanel.Sdk.Plugins.Provisioning;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;

/// <summary>
/// Each call gets one deadline shared by sending the request and reading the answer, measured
/// against the injected TimeProvider.
/// </summary>
internal sealed class RealtimeRegisterHttp(IPanelTransport transport, TimeSpan deadline, TimeProvider time)
{
    private const string AuthorizationScheme = "ApiKey";
    private const string JsonMediaType = "application/json";

    private readonly IPanelTransport _transport = transport;
    private readonly PluginHttp _http = new(time);
    private readonly TimeSpan _deadline = deadline;
    private readonly TimeProvider _time = time;

    public async Task<RealtimeRegisterHttpReply> SendAsync(RealtimeRegisterConnection connection, RealtimeRegisterCall call, CancellationToken ct)
    {
        // Taken before the request is built, so the time spent building it also counts against the
        // deadline.
        var started = _time.GetTimestamp();
        try
        {
            var client = _transport.CreateClient();
            using var request = Build(connection, call);
            // The read below gets only what is left of this budget. For example, with a 30 s
            // deadline and a 28 s send, the read gets 2 s.
            using var response = await _http.SendAsync(client, request, Remaining(started), ct);
            // A backend's Location and cookies are as caller-controlled as the Body below,
            // and nothing here reads either: honouring them would let an answer name the
            // host the plugin sends its ApiKey to next. A non-final status is then no
            // different from any other answer this method does not classify. Runs before
            // the status is read so neither is followed to somewhere that never sees it.
            PluginHttp.EnsureFinalHost(response, connection.BaseUri);
            // 429 and 5xx throw before the body is read, so their bodies are never buffered.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // Nothing is known about whether this one was processed; a retry is the caller's decision.
                throw new RealtimeRegisterUnavailableException(call.Operation, RealtimeRegisterUnavailableKind.RateLimited, (int)response.StatusCode);
            }

            if (RealtimeRegisterStatusRanges.IsServerError(response.StatusCode))
            {
                throw new RealtimeRegisterUnavailableException(call.Operation, RealtimeRegisterUnavailableKind.ServerError, (int)response.StatusCode);
            }

            // The limit is 4 MiB (4 × 1024 × 1024 bytes). A longer answer becomes an
            // unexpected-reply error.
            var body = await _http.ReadBoundedAsync(response, RealtimeRegisterLimits.MaxResponseBytes, Remaining(started), ct);
            // Encoding.UTF8 replaces invalid byte sequences instead of throwing, so a malformed
            // body surfaces later as a JSON failure.
            return new RealtimeRegisterHttpReply(response.StatusCode, Encoding.UTF8.GetString(body));
        }
        catch (PluginHttpException exception)
        {
            throw Translate(exception, call.Operation);
        }
    }

    private TimeSpan Remaining(long started)
    {
        var remaining = _deadline - _time.GetElapsedTime(started);
        // A spent deadline yields one tick rather than zero or a negative span. For example, 30 s
        // allowed and 31 s elapsed gives one tick.
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.FromTicks(1);
    }

    // A cancellation is not here: it is the caller's decision, not a property of the
    // backend, and a caller that must not propagate translates it itself. Any other
    // fault the handler reports is treated as the backend being unreachable.
    private static Exception Translate(PluginHttpException exception, string operation) => exception.Fault switch
    {
        PluginHttpFault.ResponseTooLarge => new RealtimeRegisterUnexpectedReplyException(operation, "the answer is longer than the limit"),
        PluginHttpFault.WrongHost => new RealtimeRegisterUnexpectedReplyException(operation, "the answer did not come from the API host"),
        PluginHttpFault.TimedOut => new RealtimeRegisterUnavailableException(operation, RealtimeRegisterUnavailableKind.Timeout, null),
        _ => new RealtimeRegisterUnavailableException(operation, RealtimeRegisterUnavailableKind.Unreachable, null),
    };

    private static HttpRequestMessage Build(RealtimeRegisterConnection connection, RealtimeRegisterCall call)
    {
        // Standard Uri resolution applies: a path starting with "/" replaces the base path, and
        // without a trailing slash the base's last segment is dropped.
        var request = new HttpRequestMessage(call.Method, new Uri(connection.BaseUri, call.PathAndQuery));
        request.Headers.Authorization = new AuthenticationHeaderValue(AuthorizationScheme, connection.ApiKey);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaType));
        // Only a request with a body gets Content and therefore a Content-Type.
        if (call.JsonBody is not null)
        {
            request.Content = new StringContent(call.JsonBody, Encoding.UTF8, JsonMediaType);
        }

        return request;
    }
}
