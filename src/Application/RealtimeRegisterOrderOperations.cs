/*
 * Turns the host's registrar requests into calls on a registrar connector and translates each
 * reply into host outcomes: done, already done, refused, denied or not found. Registration and
 * transfer check the connection, extended attributes, name, period, auth code and contacts locally
 * before any remote call, then read what the registrar already holds so that a repeated try
 * answers from existing state. Only after that are contact handles ensured and the order placed.
 * Renewal, the activity check and cancelling go through the domain loader, which returns the
 * connection, the parsed name and any failure together. Between calls the class keeps no state
 * beyond the injected api, loader and contact provisioner.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

/// <summary>
/// The application-layer orchestration of the order operations: availability, registration, transfer, renewal, the
/// activity check and cancelling a transfer. Each method maps the connector's answer to the host's outcomes.
/// </summary>
internal sealed class RealtimeRegisterOrderOperations(
    IRealtimeRegisterApi api,
    RealtimeRegisterDomainLoader loader,
    RealtimeRegisterContactProvisioner contacts)
{
    /// <summary>
    /// An unusable connection is denied rather than refused, and a name that fails to parse is
    /// refused as InvalidDomain without contacting the registrar. Any connector failure is handed
    /// to RealtimeRegisterOutcomes together with RegistrarError.
    /// </summary>
    public async Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(
        RegistrarAvailabilityContext context, CancellationToken ct)
    {
        RealtimeRegisterConnection? connection = RealtimeRegisterConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return RealtimeRegisterOutcomes.Denied<RegistrarAvailability>();
        }

        RealtimeRegisterDomainName? name = RealtimeRegisterDomainName.TryParse(context.DomainName);
        if (name is null)
        {
            return ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidDomain);
        }

        RealtimeRegisterReply<RegistrarAvailability> reply = await api.CheckAvailabilityAsync(connection, name, ct);
        return reply.Failure is { } failure
            ? RealtimeRegisterOutcomes.Refused<RegistrarAvailability>(failure, RegistrarRefusalReason.RegistrarError)
            : ValueResult<RegistrarAvailability, RegistrarRefusalReason>.Done(reply.Value);
    }

    /// <summary>
    /// The local checks run before any remote call, so an invalid request is refused without
    /// touching the registrar. Their order decides the reason: a request with extended attributes
    /// and a bad name is refused for the attributes, not the name.
    /// </summary>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        RegistrarRegisterContext context, CancellationToken ct)
    {
        RealtimeRegisterConnection? connection = RealtimeRegisterConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return RealtimeRegisterOutcomes.Denied<RegistrarOrder>();
        }

        // Even one extended attribute refuses the order, because the registration built below has
        // no place to carry it.
        if (context.ExtendedAttributes.Count > 0)
        {
            return Refused(RegistrarRefusalReason.AdditionalFieldsRequired);
        }

        RealtimeRegisterDomainName? name = RealtimeRegisterDomainName.TryParse(context.DomainName);
        if (name is null)
        {
            return Refused(RegistrarRefusalReason.InvalidDomain);
        }

        // A year count that the period helper cannot turn into months is refused as
        // RegistrarError, not as a validation reason.
        int? months = RealtimeRegisterPeriod.MonthsOf(context.Years);
        if (months is null)
        {
            return Refused(RegistrarRefusalReason.RegistrarError);
        }

        RealtimeRegisterRoleContacts? roleContacts = RealtimeRegisterRoleContacts.TryOf(context.Contact, context.RoleContacts);
        if (roleContacts is null)
        {
            return Refused(RegistrarRefusalReason.ContactRejected);
        }

        // A null from normalization marks a list that cannot be used. On success the normalized
        // list, not the caller's, is what gets sent.
        IReadOnlyList<string>? nameservers = RealtimeRegisterHostName.NormalizeServers(context.Nameservers);
        if (nameservers is null)
        {
            return Refused(RegistrarRefusalReason.InvalidNameservers);
        }

        // A repeated try answers from what was already held rather than re-registering.
        ValueResult<RegistrarOrder, RegistrarRefusalReason>? held = await AnswerFromHeldAsync(connection, name, ct);
        if (held is not null)
        {
            return held;
        }

        // Contacts are ensured only after the held check, so a repeat of a registration that
        // already went through creates no new contact handles.
        RealtimeRegisterReply<RealtimeRegisterContactHandles> handles = await contacts.EnsureAsync(connection, roleContacts, ct);
        if (handles.Failure is { } contactFailure)
        {
            return RealtimeRegisterOutcomes.Refused<RegistrarOrder>(contactFailure, RegistrarRefusalReason.ContactRejected);
        }

        var registration = new RealtimeRegisterRegistration(
            name, months.Value, context.WhoisPrivacy, context.AutoRenew, nameservers, handles.Value);
        RealtimeRegisterReply<RealtimeRegisterOrderResult> reply = await api.RegisterAsync(connection, registration, ct);

        // Only a genuine claim by a competing registration reads the domain back; any other reply is taken at its word,
        // so a failed write is never mistaken for one that went through.
        if (reply.Failure == RealtimeRegisterFailure.ObjectExists)
        {
            // After ObjectExists, a domain that can now be read is answered as AlreadyDone. If the
            // read gives NotFound, the name is taken by something other than this account's
            // domain, and the order is refused as InvalidDomain.
            return await AnswerFromHeldAsync(connection, name, ct) ?? Refused(RegistrarRefusalReason.InvalidDomain);
        }

        // On success the order counts as pending while the registrar reports it not yet completed.
        return reply.Failure is { } failure
            ? RealtimeRegisterOutcomes.Refused<RegistrarOrder>(failure, RegistrarRefusalReason.RegistrarError)
            : Ordered(name, reply.Value);
    }

    /// <summary>
    /// Follows the same path as registration but sends no nameservers and adds an auth code check.
    /// Its held check also accepts a pending incoming transfer as already underway.
    /// </summary>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(
        RegistrarTransferContext context, CancellationToken ct)
    {
        RealtimeRegisterConnection? connection = RealtimeRegisterConnection.TryCreate(context.Connection);
        if (connection is null)
        {
            return RealtimeRegisterOutcomes.Denied<RegistrarOrder>();
        }

        if (context.ExtendedAttributes.Count > 0)
        {
            return Refused(RegistrarRefusalReason.AdditionalFieldsRequired);
        }

        RealtimeRegisterDomainName? name = RealtimeRegisterDomainName.TryParse(context.DomainName);
        if (name is null)
        {
            return Refused(RegistrarRefusalReason.InvalidDomain);
        }

        int? months = RealtimeRegisterPeriod.MonthsOf(context.Years);
        if (months is null)
        {
            return Refused(RegistrarRefusalReason.RegistrarError);
        }

        // The code is trimmed before the length check and sent trimmed, so "  abc123  " counts as
        // 6 characters. Both bounds are inclusive: a length equal to MinLength or
        // MaxAuthCodeLength passes.
        string code = context.EppCode.Trim();
        if (code.Length is < RealtimeRegisterLimits.MinLength or > RealtimeRegisterLimits.MaxAuthCodeLength)
        {
            return Refused(RegistrarRefusalReason.InvalidTransferCode);
        }

        RealtimeRegisterRoleContacts? roleContacts = RealtimeRegisterRoleContacts.TryOf(context.Contact, context.RoleContacts);
        if (roleContacts is null)
        {
            return Refused(RegistrarRefusalReason.ContactRejected);
        }

        // A domain already held, or an incoming transfer still pending, answers as AlreadyDone.
        // Null means nothing is underway and the transfer is placed.
        ValueResult<RegistrarOrder, RegistrarRefusalReason>? held = await AnswerFromTransferAsync(connection, name, ct);
        if (held is not null)
        {
            return held;
        }

        RealtimeRegisterReply<RealtimeRegisterContactHandles> handles = await contacts.EnsureAsync(connection, roleContacts, ct);
        if (handles.Failure is { } contactFailure)
        {
            return RealtimeRegisterOutcomes.Refused<RegistrarOrder>(contactFailure, RegistrarRefusalReason.ContactRejected);
        }

        var transfer = new RealtimeRegisterTransfer(name, code, months.Value, context.WhoisPrivacy, handles.Value);
        RealtimeRegisterReply<RealtimeRegisterOrderResult> reply = await api.TransferAsync(connection, transfer, ct);

        // An existing object is read back to see whether a transfer process still runs; a state conflict is refused.
        if (reply.Failure == RealtimeRegisterFailure.ObjectExists)
        {
            // If the read-back finds neither a held domain nor a pending incoming transfer, the
            // existing object belongs elsewhere and the order is refused.
            return await AnswerFromTransferAsync(connection, name, ct)
                ?? Refused(RegistrarRefusalReason.OrderRefused);
        }

        // A state conflict becomes OrderRefused directly, without passing the connector failure
        // through RealtimeRegisterOutcomes.
        if (reply.Failure == RealtimeRegisterFailure.StateConflict)
        {
            return Refused(RegistrarRefusalReason.OrderRefused);
        }

        return reply.Failure is { } refusal
            ? RealtimeRegisterOutcomes.Refused<RegistrarOrder>(refusal, RegistrarRefusalReason.RegistrarError)
            : Ordered(name, reply.Value);
    }

    /// <summary>
    /// Renewal takes its connection and name from the loader instead of validating them here. Only
    /// the period is checked before the domain is loaded.
    /// </summary>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(
        RegistrarRenewContext context, CancellationToken ct)
    {
        int? months = RealtimeRegisterPeriod.MonthsOf(context.Years);
        if (months is null)
        {
            return Refused(RegistrarRefusalReason.RegistrarError);
        }

        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> loaded =
            await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ValueFailure<RegistrarOrder>(failure, RegistrarRefusalReason.RegistrarError);
        }

        // When the expiry already stands the renewed years past the one last recorded for the service, an earlier try
        // reached the registrar and this renewal is already applied.
        if (context.CurrentExpiresAt is { } recorded)
        {
            // With a recorded expiry, a domain that shows none throws instead of returning a
            // result. With Years = 2, the registrar's expiry must be at least two years past the
            // recorded one to count as applied; exactly two years counts. Without a recorded
            // expiry this check is skipped and the renewal is always sent.
            DateTimeOffset? current = loaded.Value.ExpiresAt
                ?? throw new RealtimeRegisterUnexpectedReplyException(RealtimeRegisterOperations.GetDomain, "the domain shows no expiry");
            if (current >= recorded.AddYears(context.Years))
            {
                return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(
                    new RegistrarOrder(loaded.Name.Name, current));
            }
        }

        // The expiry passed is the one just loaded and may be null when no recorded expiry was
        // given. The result carries the expiry from the renewal reply.
        RealtimeRegisterReply<RealtimeRegisterOrderResult> reply = await api.RenewAsync(
            loaded.Connection, loaded.Name, months.Value, loaded.Value.ExpiresAt, ct);
        return reply.Failure is { } refusal
            ? RealtimeRegisterOutcomes.ValueFailure<RegistrarOrder>(refusal, RegistrarRefusalReason.RegistrarError)
            : ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(new RegistrarOrder(loaded.Name.Name, reply.Value.ExpiresAt));
    }

    /// <summary>
    /// The transfer record is read only when the domain itself is not found.
    /// </summary>
    public async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        // The domain's own record wins on a domain that is held: it is the status the customer holds, a transfer in on
        // the registry does not undo it, and a Transfer record outlives its successful completion.
        RealtimeRegisterLoaded<RealtimeRegisterDomainInfo> domain = await loader.LoadDomainAsync(context.Connection, context.Domain, ct);
        if (domain.Failure is null)
        {
            return ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(OrderOf(domain.Value));
        }

        // Any failure other than NotFound is refused at once, and no transfer lookup is made.
        if (domain.Failure != RealtimeRegisterFailure.NotFound)
        {
            return RealtimeRegisterOutcomes.Refused<RegistrarOrder>(domain.Failure.Value, RegistrarRefusalReason.RegistrarError);
        }

        RealtimeRegisterLoaded<RealtimeRegisterTransferInfo> transfer = await loader.LoadTransferAsync(context.Connection, context.Domain, ct);
        if (transfer.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ValueFailure<RegistrarOrder>(failure, RegistrarRefusalReason.RegistrarError);
        }

        // A pending incoming transfer counts as an active order with no expiry yet and the pending
        // flag set. An ended incoming transfer is refused. Anything else, including an outgoing or
        // completed transfer, reads as NotFound.
        return transfer.Value is { Incoming: true, State: RealtimeRegisterTransferState.Pending }
            ? ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(new RegistrarOrder(transfer.Name.Name, null, true))
            : transfer.Value is { Incoming: true, State: RealtimeRegisterTransferState.Ended }
                ? Refused(RegistrarRefusalReason.OrderRefused)
                : ValueResult<RegistrarOrder, RegistrarRefusalReason>.NotFound();
    }

    /// <summary>
    /// Cancels the registrar's process for an incoming transfer that can still be stopped. A
    /// failure to load the transfer is reported with OrderRefused.
    /// </summary>
    public async Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(
        RegistrarDomainContext context, CancellationToken ct)
    {
        RealtimeRegisterLoaded<RealtimeRegisterTransferInfo> loaded = await loader.LoadTransferAsync(context.Connection, context.Domain, ct);
        if (loaded.Failure is { } loadFailure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(loadFailure, RegistrarRefusalReason.OrderRefused);
        }

        // A completed incoming transfer cannot be undone and is refused. An ended one answers
        // AlreadyDone, so repeating a cancel succeeds. Outgoing transfers are not this account's
        // to cancel. Every other incoming state falls through to cancel the process by its id.
        switch (loaded.Value)
        {
            case { Incoming: true, State: RealtimeRegisterTransferState.Completed }:
                return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.OrderRefused);
            case { Incoming: true, State: RealtimeRegisterTransferState.Ended }:
                return OperationResult<RegistrarRefusalReason>.AlreadyDone();
            case { Incoming: false }:
                return OperationResult<RegistrarRefusalReason>.NotFound();
        }

        RealtimeRegisterReply reply =
            await api.CancelProcessAsync(loaded.Connection, loaded.Value.ProcessId, ct);
        return reply.Failure is { } failure
            ? RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.OrderRefused)
            : OperationResult<RegistrarRefusalReason>.Done();
    }

    /// <summary>
    /// Answers a registration out of what the registrar already holds for a repeated try: <c>null</c> to go on and
    /// register, a settled answer, or a refusal when the query itself fails.
    /// </summary>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>?> AnswerFromHeldAsync(
        RealtimeRegisterConnection connection, RealtimeRegisterDomainName name, CancellationToken ct)
    {
        // Any held domain, pending or not, is answered as AlreadyDone with its own expiry and
        // pending status.
        RealtimeRegisterReply<RealtimeRegisterDomainInfo> held = await api.GetDomainAsync(connection, name, ct);
        if (held.Failure is { } failure)
        {
            // A name that cannot be read is not held; anything else is stated by the refusal it carries.
            return failure == RealtimeRegisterFailure.NotFound
                ? null
                : RealtimeRegisterOutcomes.Refused<RegistrarOrder>(failure, RegistrarRefusalReason.RegistrarError);
        }

        return ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(OrderOf(held.Value));
    }

    /// <summary>Answers a transfer out of what the registrar already holds for it, when a process still runs.</summary>
    private async Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>?> AnswerFromTransferAsync(
        RealtimeRegisterConnection connection, RealtimeRegisterDomainName name, CancellationToken ct)
    {
        // The domain is checked first, so a transfer that already finished and left the domain
        // held answers from the domain record.
        ValueResult<RegistrarOrder, RegistrarRefusalReason>? held = await AnswerFromHeldAsync(connection, name, ct);
        if (held is not null)
        {
            return held;
        }

        // Reached only when the domain is not held.
        RealtimeRegisterReply<RealtimeRegisterTransferInfo> transfer = await api.GetTransferAsync(connection, name, ct);
        if (transfer.Failure is { } failure)
        {
            // A transfer the registrar does not hold leaves nothing underway; anything else is stated by the refusal it carries.
            return failure == RealtimeRegisterFailure.NotFound
                ? null
                : RealtimeRegisterOutcomes.Refused<RegistrarOrder>(failure, RegistrarRefusalReason.RegistrarError);
        }

        // An ended, completed or outgoing transfer returns null, so the caller goes on to place a
        // new transfer.
        return transfer.Value is { Incoming: true, State: RealtimeRegisterTransferState.Pending }
            ? ValueResult<RegistrarOrder, RegistrarRefusalReason>.AlreadyDone(new RegistrarOrder(name.Name, null, true))
            : null;
    }

    /// <summary>The order a freshly ordered registration or transfer is, and whether it still waits to be completed.</summary>
    private static ValueResult<RegistrarOrder, RegistrarRefusalReason> Ordered(
        RealtimeRegisterDomainName name, RealtimeRegisterOrderResult result)
        => ValueResult<RegistrarOrder, RegistrarRefusalReason>.Done(new RegistrarOrder(name.Name, result.ExpiresAt, !result.Completed));

    /// <summary>The order a domain that is held amounts to.</summary>
    private static RegistrarOrder OrderOf(RealtimeRegisterDomainInfo info) => new(info.Name.Name, info.ExpiresAt, info.IsPending);

    /// <summary>
    /// Shorthand for a refusal with no connector failure attached. It is used for local validation
    /// and for refusals based on state.
    /// </summary>
    private static ValueResult<RegistrarOrder, RegistrarRefusalReason> Refused(RegistrarRefusalReason reason)
        => ValueResult<RegistrarOrder, RegistrarRefusalReason>.Refused(reason);
}
