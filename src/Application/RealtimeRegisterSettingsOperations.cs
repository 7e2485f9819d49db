using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

/// <summary>
/// The application-layer orchestration of a held domain's settings: the outgoing transfer, the EPP code, nameservers,
/// the auto-renew, privacy and lock flags, and the contacts. A setting that already stands as asked is answered as
/// already done, with no write.
/// </summary>
internal sealed class RealtimeRegisterSettingsOperations(
    IRealtimeRegisterApi api,
    RealtimeRegisterDomainLoader loader,
    RealtimeRegisterContactProvisioner contacts)
{
    /// <summary>
    /// Lifts the transfer lock, so the domain can leave with its EPP code.
    /// </summary>
    public Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(
        RegistrarDomainContext context, CancellationToken ct) =>
        SetRegistrarLockAsync(new RegistrarFlagContext(context.Connection, context.Domain, false), ct);

    /// <summary>The domain's auth code, as the registrar holds it.</summary>
    public async Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded = await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ValueFailure<RegistrarEppCode>(failure, RegistrarRefusalReason.RegistrarError);
        }

        // A domain the registrar shows no code for has none to hand out.
        return loaded.Value.AuthCode is { Length: > 0 } code
            ? ValueResult<RegistrarEppCode, RegistrarRefusalReason>.Done(new RegistrarEppCode(code))
            : ValueResult<RegistrarEppCode, RegistrarRefusalReason>.NotFound();
    }

    /// <summary>Puts the domain on the given nameservers; a set that does not parse is refused before any call.</summary>
    public async Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(
        RegistrarNameserversContext context, CancellationToken ct)
    {
        IReadOnlyList<string>? nameservers = RealtimeRegisterHostName.NormalizeServers(context.Nameservers);
        if (nameservers is null)
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidNameservers);
        }

        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded = await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidNameservers);
        }

        // The held list is in stored form, so it is the second one SameServers compares.
        return RealtimeRegisterHostName.SameServers(nameservers, loaded.Value.Nameservers)
            ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
            : await ChangeAsync(loaded, new RealtimeRegisterDomainChange(Nameservers: nameservers), RegistrarRefusalReason.InvalidNameservers, ct);
    }

    public Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(RegistrarFlagContext context, CancellationToken ct) =>
        SetFlagAsync(context, info => info.AutoRenew, (_, on) => new RealtimeRegisterDomainChange(AutoRenew: on), ct);

    public Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(RegistrarFlagContext context, CancellationToken ct) =>
        SetFlagAsync(context, info => info.Privacy, (_, on) => new RealtimeRegisterDomainChange(Privacy: on), ct);

    /// <summary>The lock is a status word, so the whole status list is sent with the word set or cleared.</summary>
    public Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(RegistrarFlagContext context, CancellationToken ct) =>
        SetFlagAsync(context, info => info.Locked,
            (info, on) => new RealtimeRegisterDomainChange(Statuses: RealtimeRegisterStatusWords.WithLock(info.Statuses, on)), ct);

    /// <summary>The registrant's contact, read back by its handle.</summary>
    public async Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded = await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ValueFailure<RegistrarContact>(failure, RegistrarRefusalReason.RegistrarError);
        }

        RealtimeRegisterReply<RealtimeRegisterContact> reply = await api.GetContactAsync(loaded.Connection, loaded.Value.Registrant, ct);
        return reply.Failure is { } refusal
            ? RealtimeRegisterOutcomes.ValueFailure<RegistrarContact>(refusal, RegistrarRefusalReason.RegistrarError)
            : ValueResult<RegistrarContact, RegistrarRefusalReason>.Done(reply.Value.ToRegistrar());
    }

    /// <summary>
    /// Makes sure the contacts exist at the registrar and puts the domain on their handles. A contact that cannot be
    /// shaped is refused before any call.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(
        RegistrarContactContext context, CancellationToken ct)
    {
        RealtimeRegisterRoleContacts? roleContacts = RealtimeRegisterRoleContacts.TryOf(context.Contact, context.RoleContacts);
        if (roleContacts is null)
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.ContactRejected);
        }

        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded = await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.ContactRejected);
        }

        if (roleContacts.Handles().AreHeldBy(loaded.Value))
        {
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();
        }

        RealtimeRegisterReply<RealtimeRegisterContactHandles> handles = await contacts.EnsureAsync(loaded.Connection, roleContacts, ct);
        return handles.Failure is { } contactFailure
            ? RealtimeRegisterOutcomes.ActionFailure(contactFailure, RegistrarRefusalReason.ContactRejected)
            : await ChangeAsync(loaded, new RealtimeRegisterDomainChange(Handles: handles.Value), RegistrarRefusalReason.ContactRejected, ct);
    }

    /// <summary>Sets one flag of the domain, unless it already stands as asked.</summary>
    private async Task<OperationResult<RegistrarRefusalReason>> SetFlagAsync(
        RegistrarFlagContext context,
        Func<RealtimeRegisterDomainInfo, bool> current,
        Func<RealtimeRegisterDomainInfo, bool, RealtimeRegisterDomainChange> change,
        CancellationToken ct)
    {
        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded = await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.OperationFailed);
        }

        return current(loaded.Value) == context.Enabled
            ? OperationResult<RegistrarRefusalReason>.AlreadyDone()
            : await ChangeAsync(loaded, change(loaded.Value, context.Enabled), RegistrarRefusalReason.OperationFailed, ct);
    }

    /// <summary>Sends one change to the domain that was loaded, on the connection it was loaded with.</summary>
    private async Task<OperationResult<RegistrarRefusalReason>> ChangeAsync(
        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded, RealtimeRegisterDomainChange change,
        RegistrarRefusalReason whenInvalid, CancellationToken ct)
    {
        RealtimeRegisterReply reply = await api.UpdateDomainAsync(loaded.Connection, loaded.Name, change, ct);
        return reply.Failure is { } failure
            ? RealtimeRegisterOutcomes.ActionFailure(failure, whenInvalid)
            : OperationResult<RegistrarRefusalReason>.Done();
    }
}
