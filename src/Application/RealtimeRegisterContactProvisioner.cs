/*
 * Makes sure each contact used by a domain's roles exists at the registrar, then returns the
 * roles' contact handles.
 */
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

internal sealed class RealtimeRegisterContactProvisioner
{
    private readonly IRealtimeRegisterApi _api;

    public RealtimeRegisterContactProvisioner(IRealtimeRegisterApi api)
    {
        _api = api;
    }

    public async Task<RealtimeRegisterReply<RealtimeRegisterContactHandles>> EnsureAsync(RealtimeRegisterConnection connection, RealtimeRegisterRoleContacts contacts, CancellationToken ct)
    {
        // Distinct collapses equal contacts shared by several roles, so each one is sent once.
        foreach (RealtimeRegisterContact contact in contacts.Distinct())
        {
            RealtimeRegisterFailure? failure = (await _api.CreateContactAsync(connection, contact, ct)).Failure;
            // ObjectExists counts as success so that existing contacts pass. The first other
            // refusal ends the loop, and contacts already created stay in place.
            if (failure is { } refusal && refusal != RealtimeRegisterFailure.ObjectExists)
            {
                return RealtimeRegisterReply<RealtimeRegisterContactHandles>.Refused(refusal);
            }
        }

        return RealtimeRegisterReply<RealtimeRegisterContactHandles>.Answered(contacts.Handles());
    }
}
