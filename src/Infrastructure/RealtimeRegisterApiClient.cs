/*
 * Turns each registrar operation into a call description and sends it through the shared HTTP
 * helper. The description holds the operation name, HTTP method, path, an optional JSON body, and
 * whether a 404 means absence. Operations that expect data go through QueryAsync, which hands a
 * successful reply to a per-operation reader delegate. Operations that expect no data go through
 * ChangeAsync, which only checks success. The readers parse JSON into wire types and build domain
 * results, throwing an unexpected-reply exception when a required field is missing. Both paths
 * share FailureOf, which reads the error body, classifies it, logs most refusals and throws when
 * classification yields nothing.
 */
using System.Net;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;

/// <summary>Realtime Register's own registrar API, spoken the way the module speaks to it.</summary>
internal sealed class RealtimeRegisterApiClient(RealtimeRegisterHttp http, ILogger logger) : IRealtimeRegisterApi
{
    public Task<RealtimeRegisterReply<RealtimeRegisterDomainInfo>> GetDomainAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        CancellationToken ct)
    {
        // NotFoundIsAbsence is true, so the classifier in FailureOf is told that a 404 here may
        // simply mean the domain does not exist.
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.GetDomain, HttpMethod.Get,
            RealtimeRegisterPaths.Domain(domain.Name), null, NotFoundIsAbsence: true);
        // The reader gets the requested domain name as well as the parsed body, so the result is
        // built from both.
        return QueryAsync(connection, call,
            reply => RealtimeRegisterDomainReader.Read(domain, RealtimeRegisterJson.Read<RealtimeRegisterDomainWire>(call.Operation, reply.Body)),
            ct);
    }

    public Task<RealtimeRegisterReply<RegistrarAvailability>> CheckAvailabilityAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        CancellationToken ct)
    {
        // `renewPrice` has to ride in the URL: without it the premium price goes unsaid.
        var path = RealtimeRegisterPaths.WithFlag(RealtimeRegisterPaths.Check(domain.Name), RealtimeRegisterQueryKeys.RenewPrice);
        // A 404 here is not passed on as absence, since the check endpoint answers for names that
        // are not registered.
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.CheckAvailability, HttpMethod.Get, path, null, NotFoundIsAbsence: false);
        return QueryAsync(connection, call, reply => ReadAvailability(call.Operation, reply.Body), ct);
    }

    public Task<RealtimeRegisterReply> CreateContactAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterContact contact,
        CancellationToken ct)
    {
        // The path combines the connection's customer with the contact's own handle, and the
        // contact is mapped to its wire shape before serialization.
        var call = new RealtimeRegisterCall(
            RealtimeRegisterOperations.CreateContact, HttpMethod.Post, RealtimeRegisterPaths.Contact(connection.Customer, contact.Handle),
            RealtimeRegisterJson.Write(RealtimeRegisterContactMapper.ToWire(contact)), NotFoundIsAbsence: false);
        // Only success or refusal matters here, so the reply body is never parsed.
        return ChangeAsync(connection, call, ct);
    }

    public Task<RealtimeRegisterReply<RealtimeRegisterContact>> GetContactAsync(
        RealtimeRegisterConnection connection,
        string handle,
        CancellationToken ct)
    {
        // The handle is used as given, and a 404 is flagged as possible absence of that contact.
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.GetContact, HttpMethod.Get,
            RealtimeRegisterPaths.Contact(connection.Customer, handle), null, NotFoundIsAbsence: true);
        return QueryAsync(connection, call,
            reply => RealtimeRegisterContactMapper.FromWire(
                     call.Operation, RealtimeRegisterJson.Read<RealtimeRegisterContactWire>(call.Operation, reply.Body)),
            ct);
    }

    public Task<RealtimeRegisterReply<RealtimeRegisterOrderResult>> RegisterAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterRegistration registration,
        CancellationToken ct)
    {
        // The body is built from the connection's customer together with the registration.
        var call = new RealtimeRegisterCall(
            RealtimeRegisterOperations.Register, HttpMethod.Post, RealtimeRegisterPaths.Domain(registration.Domain.Name),
            RealtimeRegisterJson.Write(RealtimeRegisterBodyMapper.Create(connection.Customer, registration)),
            NotFoundIsAbsence: false);
        // The order counts as completed only when the status is 201 Created. ReadOrder's extra 202
        // test cannot also match 201, so 201 gives completed and 200 or 202 give not completed.
        return QueryAsync(connection, call,
            reply => ReadOrder(call.Operation, reply, completed: reply.Status == HttpStatusCode.Created), ct);
    }

    public Task<RealtimeRegisterReply<RealtimeRegisterTransferInfo>> GetTransferAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        CancellationToken ct)
    {
        // The transfer status is read from the transfer path, and a 404 is flagged as possible
        // absence.
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.GetTransfer, HttpMethod.Get,
            RealtimeRegisterPaths.Transfer(domain.Name), null, NotFoundIsAbsence: true);
        return QueryAsync(connection, call,
            reply => RealtimeRegisterDomainReader.ReadTransfer(
                     call.Operation, RealtimeRegisterJson.Read<RealtimeRegisterTransferStatusWire>(call.Operation, reply.Body)),
            ct);
    }

    public Task<RealtimeRegisterReply<RealtimeRegisterOrderResult>> TransferAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterTransfer transfer,
        CancellationToken ct)
    {
        // This posts to the same transfer path that GetTransferAsync reads, with a body that
        // carries the connection's customer.
        var call = new RealtimeRegisterCall(
            RealtimeRegisterOperations.Transfer, HttpMethod.Post, RealtimeRegisterPaths.Transfer(transfer.Domain.Name),
            RealtimeRegisterJson.Write(RealtimeRegisterBodyMapper.Transfer(connection.Customer, transfer)),
            NotFoundIsAbsence: false);
        // Unlike registration, completion here depends on the transfer state in the body as well
        // as on the status code.
        return QueryAsync(connection, call,
            reply => ReadTransferOrder(call.Operation, reply), ct);
    }

    public Task<RealtimeRegisterReply<RealtimeRegisterOrderResult>> RenewAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        int months,
        DateTimeOffset? currentExpiry,
        CancellationToken ct)
    {
        // A current expiry is converted to UTC before it is written, and a null expiry stays null
        // in the body.
        var call = new RealtimeRegisterCall(
            RealtimeRegisterOperations.Renew, HttpMethod.Post, RealtimeRegisterPaths.Renew(domain.Name),
            RealtimeRegisterJson.Write(new RealtimeRegisterRenewWire(months, currentExpiry?.ToUniversalTime())),
            NotFoundIsAbsence: false);
        // Completed is passed as true, so ReadOrder alone decides: a 200 yields completed, while a
        // 202 yields not completed.
        return QueryAsync(connection, call,
            reply => ReadOrder(call.Operation, reply, completed: true), ct);
    }

    public Task<RealtimeRegisterReply> UpdateDomainAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        RealtimeRegisterDomainChange change,
        CancellationToken ct)
    {
        // The change is mapped to a wire body and posted to the domain's update path, not to the
        // domain path that registration uses.
        var call = new RealtimeRegisterCall(
            RealtimeRegisterOperations.UpdateDomain, HttpMethod.Post, RealtimeRegisterPaths.Update(domain.Name),
            RealtimeRegisterJson.Write(RealtimeRegisterBodyMapper.Update(change)), NotFoundIsAbsence: false);
        return ChangeAsync(connection, call, ct);
    }

    public Task<RealtimeRegisterReply<IReadOnlyList<RealtimeRegisterZoneRecord>>> GetZoneRecordsAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        CancellationToken ct)
    {
        // A 404 is flagged as possible absence of the zone.
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.GetZone, HttpMethod.Get, RealtimeRegisterPaths.Zone(domain.Name),
            null, NotFoundIsAbsence: true);
        return QueryAsync(connection, call, reply => ReadZone(call.Operation, reply.Body), ct);
    }

    public Task<RealtimeRegisterReply> UpdateZoneRecordsAsync(
        RealtimeRegisterConnection connection,
        RealtimeRegisterDomainName domain,
        IReadOnlyList<RealtimeRegisterZoneRecord> records,
        CancellationToken ct)
    {
        // Each record is mapped in order into a list before serialization, so an empty input sends
        // an empty record list.
        var wire = new RealtimeRegisterZoneUpdateWire(records.Select(RealtimeRegisterRecordMapper.ToWire).ToList());
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.UpdateZone, HttpMethod.Post,
            RealtimeRegisterPaths.ZoneUpdate(domain.Name), RealtimeRegisterJson.Write(wire),
            NotFoundIsAbsence: false);
        return ChangeAsync(connection, call, ct);
    }

    public Task<RealtimeRegisterReply> CancelProcessAsync(
        RealtimeRegisterConnection connection,
        long processId,
        CancellationToken ct)
    {
        // The process is cancelled by its numeric id with a DELETE, and a 404 is not treated as
        // absence.
        var call = new RealtimeRegisterCall(RealtimeRegisterOperations.CancelProcess, HttpMethod.Delete,
            RealtimeRegisterPaths.Process(processId), null, NotFoundIsAbsence: false);
        return ChangeAsync(connection, call, ct);
    }

    public Task<RealtimeRegisterReply> ProbeAsync(RealtimeRegisterConnection connection, CancellationToken ct)
    {
        // The credit endpoint serves as a connection check. Going through ChangeAsync means its
        // body is ignored and only success or refusal is reported.
        var call = new RealtimeRegisterCall(
            RealtimeRegisterOperations.GetCredit, HttpMethod.Get, RealtimeRegisterPaths.Credit(connection.Customer), null, NotFoundIsAbsence: true);
        return ChangeAsync(connection, call, ct);
    }

    /// <summary>Reads the availability answer, whether the name is free or taken.</summary>
    private static RegistrarAvailability ReadAvailability(string operation, string body)
    {
        var wire = RealtimeRegisterJson.Read<RealtimeRegisterAvailabilityWire>(operation, body);
        // Without the availability flag the answer cannot be interpreted, so the reply is rejected
        // rather than read as a default.
        if (wire.Available is not {} available)
            throw new RealtimeRegisterUnexpectedReplyException(operation, "the answer has no availability flag");
        // The plain flag is returned when the name is taken, not premium, or missing a price or
        // currency. For example, available true, premium true, price 1500 and currency present
        // gives a premium result, with 1500 passed through FromCents.
        if (available is not true || wire.Premium is not true || wire.Price is not {} price || wire.Currency is not {} currency)
            return new RegistrarAvailability(available);
        return new RegistrarAvailability(true)
        {
            Reason       = RegistrarAvailabilityReason.Premium,
            PremiumPrice = new RegistrarPremiumPrice(currency, RealtimeRegisterMoney.FromCents(price),
                wire.RenewPrice is { } renew ? RealtimeRegisterMoney.FromCents(renew) : null)
        };
    }

    /// <summary>Reads the answer to a registration or a renewal.</summary>
    private static RealtimeRegisterOrderResult ReadOrder(string operation, RealtimeRegisterHttpReply reply, bool completed)
    {
        // A reply without a domain name is rejected even when the status was a success.
        var wire = RealtimeRegisterJson.Read<RealtimeRegisterOrderWire>(operation, reply.Body);
        if (wire.DomainName is null)
            throw new RealtimeRegisterUnexpectedReplyException(operation, "the answer names no domain");
        // Nothing in the body says the order finished, so `202` is what says it has not.
        return new RealtimeRegisterOrderResult(completed && reply.Status != HttpStatusCode.Accepted, wire.ExpiryDate);
    }

    /// <summary>
    ///     Reads the answer to <see cref="IRealtimeRegisterApi.TransferAsync"/>, which has finished only
    ///     when it comes back <c>200</c> and the transfer itself says it is completed.
    /// </summary>
    private static RealtimeRegisterOrderResult ReadTransferOrder(string operation, RealtimeRegisterHttpReply reply)
    {
        // The transfer answer is parsed with the same wire type that GetTransferAsync uses.
        var wire = RealtimeRegisterJson.Read<RealtimeRegisterTransferStatusWire>(operation, reply.Body);
        if (wire.DomainName is null)
            throw new RealtimeRegisterUnexpectedReplyException(operation, "the answer names no domain");
        // Completion needs exactly 200 and a status word that maps to Completed. So 201, 202 or
        // any other state all mean the transfer is still pending.
        var completed = reply.Status == HttpStatusCode.OK &&
                        RealtimeRegisterStatusWords.TransferStateOf(wire.Status) == RealtimeRegisterTransferState.Completed;
        return new RealtimeRegisterOrderResult(completed, wire.ExpiryDate);
    }

    /// <summary>Reads a zone, every record in it.</summary>
    private static IReadOnlyList<RealtimeRegisterZoneRecord> ReadZone(string operation, string body)
    {
        var wire = RealtimeRegisterJson.Read<RealtimeRegisterZoneWire>(operation, body);
        // Missing Records is read as an empty zone. A null entry throws rather than being skipped,
        // and record order is kept.
        return (wire.Records ?? [])
            .Select(record => record ?? throw new RealtimeRegisterUnexpectedReplyException(operation, "the answer has an empty record"))
            .Select(record => RealtimeRegisterRecordMapper.FromWire(operation, record))
            .ToList();
    }

    /// <summary>Accepts a change that answers with no body at all.</summary>
    private async Task<RealtimeRegisterReply> ChangeAsync(
        RealtimeRegisterConnection connection, RealtimeRegisterCall call, CancellationToken ct)
    {
        // On success nothing in the reply is read, and any refusal is classified by FailureOf.
        var reply = await http.SendAsync(connection, call, ct);
        return reply.IsSuccess ? RealtimeRegisterReply.Accepted : RealtimeRegisterReply.Refused(FailureOf(call, reply));
    }

    /// <summary>Reads a query's body, or its refusal, and names what went wrong.</summary>
    private async Task<RealtimeRegisterReply<T>> QueryAsync<T>(
        RealtimeRegisterConnection connection, RealtimeRegisterCall call,
        Func<RealtimeRegisterHttpReply, T> read, CancellationToken ct)
        where T : class
    {
        var reply = await http.SendAsync(connection, call, ct);
        // The reader delegate runs only on success. Any exception it throws for a malformed body
        // propagates out of the returned task instead of becoming a refusal.
        return reply.IsSuccess
            ? RealtimeRegisterReply<T>.Answered(read(reply))
            : RealtimeRegisterReply<T>.Refused(FailureOf(call, reply));
    }

    /// <summary>
    ///     Names what went wrong, and logs the type and status of every refusal other than a taken
    ///     name or a missing object.
    /// </summary>
    private RealtimeRegisterFailure FailureOf(RealtimeRegisterCall call, RealtimeRegisterHttpReply reply)
    {
        // The status is passed with the body, so the error reader has it even when the body is
        // empty.
        var error = RealtimeRegisterErrorReader.Read(reply.Status, reply.Body);
        // The call's NotFoundIsAbsence flag reaches the classifier here, so the same 404 can be
        // classified differently depending on the call.
        var failure = RealtimeRegisterFailures.Classify(error, call.NotFoundIsAbsence);
        // A null classification is neither of the two quiet cases, so it is logged before the
        // throw below. A missing error type is logged as "none", and the status as its number.
        if (failure is not (RealtimeRegisterFailure.ObjectExists or RealtimeRegisterFailure.NotFound))
            logger.LogWarning("Realtime Register refused {Operation} with HTTP {Status} and type {Type}.",
                call.Operation, (int)reply.Status, error.Type ?? "none");
        // Only a failure the classifier recognises is returned. Anything else becomes an
        // unexpected-reply exception carrying the operation name.
        return failure ?? throw new RealtimeRegisterUnexpectedReplyException(
            call.Operation, "the refusal is not one the API documents");
    }
}
