/*
 * Checks whether stored registrar connection settings can reach the Realtime Register API, and
 * maps the result onto the panel's connection-test outcome. Settings that cannot be turned into a
 * connection fail before any network call. Otherwise a single probe is sent, and its failure kind
 * or a known API exception decides between connected, authentication failure and unreachable.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

internal sealed class RealtimeRegisterAccountOperations
{
    private readonly IRealtimeRegisterApi _api;

    private readonly ILogger _logger;

    public RealtimeRegisterAccountOperations(IRealtimeRegisterApi api, ILogger logger)
    {
        _api = api;
        _logger = logger;
    }

    public async Task<PanelConnectionTestResult> TestConnectionAsync(RegistrarTestConnectionContext context, CancellationToken ct)
    {
        // A null here means the raw settings did not yield a usable connection, so no request is
        // made and the result is InvalidConfiguration.
        RealtimeRegisterConnection? connection = RealtimeRegisterConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.InvalidConfiguration);
        }

        try
        {
            RealtimeRegisterReply reply = await _api.ProbeAsync(connection, ct);
            // NotFound and AccessDenied both count as rejected credentials, and any other failure
            // kind counts as unreachable.
            return reply.Failure switch
            {
                null => PanelConnectionTestResult.Connected(),
                RealtimeRegisterFailure.NotFound or RealtimeRegisterFailure.AccessDenied => PanelConnectionTestResult.Failed(PanelConnectionOutcome.AuthFailed),
                _ => PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable),
            };
        }
        catch (Exception exception) when (exception is RealtimeRegisterUnavailableException or RealtimeRegisterUnexpectedReplyException)
        {
            // Only the two API exception types are caught and logged by type name. Any other
            // exception propagates to the caller.
            _logger.LogWarning("The Realtime Register connection test failed with {ExceptionType}.", exception.GetType().Name);
            return PanelConnectionTestResult.Failed(PanelConnectionOutcome.Unreachable);
        }
    }
}
