/*
 * Turns raw panel connection settings and a domain into parsed Realtime Register values, then runs
 * one read against the API. It returns either the data, together with the connection and name it
 * was read through, or a failure kind. The three public loaders differ only in which API read they
 * pass to the shared LoadAsync, and all of them use the caller's cancellation token.
 */
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

internal sealed class RealtimeRegisterDomainLoader
{
    private readonly IRealtimeRegisterApi _api;

    public RealtimeRegisterDomainLoader(IRealtimeRegisterApi api)
    {
        _api = api;
    }

    public Task<RealtimeRegisterLoaded<RealtimeRegisterDomainInfo>> LoadDomainAsync(RegistrarConnection raw, RegistrarDomain domain, CancellationToken ct)
    {
        return LoadAsync(raw, domain.Name, (connection, name) => _api.GetDomainAsync(connection, name, ct));
    }

    public Task<RealtimeRegisterLoaded<IReadOnlyList<RealtimeRegisterZoneRecord>>> LoadZoneAsync(RegistrarConnection raw, RegistrarDomain domain, CancellationToken ct)
    {
        return LoadAsync(raw, domain.Name, (connection, name) => _api.GetZoneRecordsAsync(connection, name, ct));
    }

    public Task<RealtimeRegisterLoaded<RealtimeRegisterTransferInfo>> LoadTransferAsync(RegistrarConnection raw, RegistrarDomain domain, CancellationToken ct)
    {
        return LoadAsync(raw, domain.Name, (connection, name) => _api.GetTransferAsync(connection, name, ct));
    }

    private static async Task<RealtimeRegisterLoaded<T>> LoadAsync<T>(RegistrarConnection raw, string domain, Func<RealtimeRegisterConnection, RealtimeRegisterDomainName, Task<RealtimeRegisterReply<T>>> read)
        where T : class
    {
        // Settings that cannot be parsed are reported as AccessDenied, and the API is not called.
        RealtimeRegisterConnection? connection = RealtimeRegisterConnection.TryCreate(raw);
        if (connection is null)
        {
            return RealtimeRegisterLoaded<T>.Failed(RealtimeRegisterFailure.AccessDenied);
        }

        // A domain name that does not parse is reported as NotFound, again without an API call.
        RealtimeRegisterDomainName? name = RealtimeRegisterDomainName.TryParse(domain);
        if (name is null)
        {
            return RealtimeRegisterLoaded<T>.Failed(RealtimeRegisterFailure.NotFound);
        }

        RealtimeRegisterReply<T> reply = await read(connection, name);
        // Found keeps the parsed connection and name so later writes, such as the DNS operations'
        // WriteAsync, can reuse them.
        return reply.Failure is { } failure ? RealtimeRegisterLoaded<T>.Failed(failure) : RealtimeRegisterLoaded<T>.Found(connection, name, reply.Value);
    }
}
