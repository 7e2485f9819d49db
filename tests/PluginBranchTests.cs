/*
 * Checks the branches that whole jobs rest on, each against a fresh Panel, because xUnit builds a
 * new class instance for every test. Repeated writes must be recognised from registrar state.
 * Registrar error types must map to refusal reasons. Bad input must be refused with no HTTP
 * request at all. A registrar that fails must read as Unreachable, while the caller's own
 * cancellation still throws.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using static Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests.Panel;
using static Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests.PluginJobTests;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests;

/// <summary>The branches the jobs rest on: repeats, refusals, input checked before any call, and an unreachable registrar.</summary>
public sealed class PluginBranchTests
{
    private readonly Panel _panel = new();

    private RealtimeRegisterRegistrarPlugin Plugin => _panel.Plugin;

    [Fact]
    public async Task Repeated_orders_and_changes_answer_AlreadyDone_without_a_second_write()
    {
        var first = await _panel.RegisterAsync("my-shop.com");
        var again = await _panel.RegisterAsync("my-shop.com");
        await Plugin.AddDnsRecordAsync(Record("my-shop.com", A("www", "192.0.2.10", 0)), default);
        // The same record with the host in capitals must count as a repeat, so host names compare
        // without case and no second zone/update is sent.
        var addAgain = await Plugin.AddDnsRecordAsync(Record("my-shop.com", A("WWW", "192.0.2.10", 0)), default);
        var deleteAbsent = await Plugin.DeleteDnsRecordAsync(new(Connection, new("my-shop.com"), A("ftp", "192.0.2.10", 0)), default);
        var sameContact = await Plugin.SetContactAsync(new RegistrarContactContext(Connection, new("my-shop.com"), Anna), default);
        // CurrentExpiresAt is one year before the real expiry, so the one-year renewal already
        // shows as applied. The plug-in must answer AlreadyDone with the expiry unchanged and send
        // no /renew.
        var renewed = await Plugin.RenewAsync(new RegistrarRenewContext(Connection, new("my-shop.com"), 1, first.Value!.ExpiresAt!.Value.AddYears(-1)), default);
        await Plugin.TransferAsync(new RegistrarTransferContext(Connection, "moving.com", 1, "Move-Me-42", Anna), default);
        var transferAgain = await Plugin.TransferAsync(new RegistrarTransferContext(Connection, "moving.com", 1, "Move-Me-42", Anna), default);
        await Plugin.CancelTransferAsync(On("moving.com"), default);
        // The first cancel leaves the process cancelled. RealtimeRegisterStandIn's Cancel refuses
        // a non-pending process, so the repeat must be recognised as done rather than passed on as
        // a refusal.
        var cancelAgain = await Plugin.CancelTransferAsync(On("moving.com"), default);

        Assert.Equal(first.Value, again.Value);
        Assert.All([again.Outcome, addAgain.Outcome, deleteAbsent.Outcome, sameContact.Outcome, renewed.Outcome, transferAgain.Outcome, cancelAgain.Outcome],
            outcome => Assert.Equal(ResultOutcome.AlreadyDone, outcome));
        Assert.Equal(first.Value.ExpiresAt, renewed.Value!.ExpiresAt);
        Assert.Single(_panel.Requests.Sent, "POST /v2/domains/my-shop.com");
        Assert.Single(_panel.Requests.Sent, "POST /v2/domains/my-shop.com/zone/update");
        Assert.Single(_panel.Requests.Sent, "POST /v2/domains/moving.com/transfer");
        // Any /update outside /zone/ would be a domain update. This proves that the unchanged
        // contact rewrote nothing.
        Assert.DoesNotContain(_panel.Requests.Sent, sent => sent.EndsWith("/update") && !sent.Contains("/zone/"));
        Assert.DoesNotContain(_panel.Requests.Sent, sent => sent.EndsWith("/renew"));
    }

    [Fact]
    public async Task Registrar_refusals_are_mapped_to_their_reasons()
    {
        // Each call provokes one error type in RealtimeRegisterStandIn. gold.com costs more than
        // the credit (InsufficientCreditException), .org is not offered (UnsupportedTld) and a
        // wrong code gives AuthCodeInvalidError. A name not held elsewhere gives
        // ObjectStatusProhibitsOperation, and moving.com is held elsewhere, so registering it
        // gives ObjectExists.
        var premium = await _panel.RegisterAsync("gold.com");
        var unsupported = await Plugin.CheckAvailabilityAsync(new RegistrarAvailabilityContext(Connection, "my-shop.org"), default);
        var wrongCode = await Plugin.TransferAsync(new RegistrarTransferContext(Connection, "moving.com", 1, "Wrong-Code", Anna), default);
        var notElsewhere = await Plugin.TransferAsync(new RegistrarTransferContext(Connection, "free-name.com", 1, "Any-Code", Anna), default);
        var heldElsewhere = await _panel.RegisterAsync("moving.com");
        // The account does not hold free-name.com, so the domain routes answer 404
        // ObjectDoesNotExist. The plug-in reports this as NotFound, not as a refusal reason.
        var notHeld = await Plugin.SetAutoRenewAsync(new RegistrarFlagContext(Connection, new("free-name.com"), true), default);

        Assert.Equal(RegistrarRefusalReason.InsufficientFunds, premium.Reason);
        Assert.Equal(RegistrarRefusalReason.TldUnavailable, unsupported.Reason);
        Assert.Equal(RegistrarRefusalReason.AuthorizationCodeInvalid, wrongCode.Reason);
        Assert.Equal(RegistrarRefusalReason.OrderRefused, notElsewhere.Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidDomain, heldElsewhere.Reason);
        Assert.Equal(ResultOutcome.NotFound, notHeld.Outcome);
    }

    [Fact]
    public async Task Bad_connections_names_and_input_are_refused_before_any_call()
    {
        RegistrarConnection shortHandle = new("ab", Panel.Key, null, null, true);
        // A live API host paired with test mode is a mismatched connection and counts as
        // Unauthorized.
        RegistrarConnection liveHostInTestMode = new(Customer, Panel.Key, null, null, true, "https://api.yoursrs.com/");
        RegistrarContact noPhone = Anna with { Phone = "0201234567" };
        RegistrarDomain domain = new("my-shop.com");

        Assert.Equal(RegistrarRefusalReason.Unauthorized, (await Plugin.CheckAvailabilityAsync(new(shortHandle, "my-shop.com"), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.Unauthorized, (await Plugin.CheckAvailabilityAsync(new(liveHostInTestMode, "my-shop.com"), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidDomain, (await Plugin.CheckAvailabilityAsync(new(Connection, "my_shop.com"), default)).Reason);
        Assert.Equal(PanelConnectionOutcome.InvalidConfiguration,
            (await Plugin.TestConnectionAsync(new(new(Customer, "key with spaces", null, null, false)), default)).Outcome);
        Assert.Equal(RegistrarRefusalReason.AdditionalFieldsRequired, (await Plugin.RegisterAsync(
            new(Connection, "my-shop.com", 1, Anna, []) { ExtendedAttributes = new Dictionary<string, string> { ["x"] = "y" } }, default)).Reason);
        // Eleven years is refused locally as RegistrarError, so no request is sent.
        Assert.Equal(RegistrarRefusalReason.RegistrarError, (await _panel.RegisterAsync("my-shop.com", years: 11)).Reason);
        // 0201234567 lacks the leading + and country code that Anna's "+31.20 123 4567" carries.
        Assert.Equal(RegistrarRefusalReason.ContactRejected, (await Plugin.RegisterAsync(new(Connection, "my-shop.com", 1, noPhone, []), default)).Reason);
        // These two differ only in case and a trailing dot, so they count as duplicates.
        Assert.Equal(RegistrarRefusalReason.InvalidNameservers,
            (await Plugin.RegisterAsync(new(Connection, "my-shop.com", 1, Anna, ["ns1.example.net", "NS1.example.net."]), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidTransferCode, (await Plugin.TransferAsync(new(Connection, "moving.com", 1, "   ", Anna), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidNameservers, (await Plugin.SetNameserversAsync(new(Connection, domain, ["ns1"]), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.ContactRejected, (await Plugin.SetContactAsync(new(Connection, domain, noPhone), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.InvalidRegistrationData,
            (await Plugin.AddDnsRecordAsync(Record("my-shop.com", new(null, RegistrarDnsRecordType.Mx, "@", "mail.example.net", 0, null)), default)).Reason);
        Assert.Equal(RegistrarRefusalReason.Unauthorized, (await Plugin.GetEppCodeAsync(new(shortHandle, domain), default)).Reason);
        Assert.Equal(ResultOutcome.NotFound, (await Plugin.GetDnsRecordsAsync(On("not a name"), default)).Outcome);
        // Every case above must have been refused before reaching the handler.
        Assert.Empty(_panel.Requests.Sent);
    }

    /// <summary>
    /// Each case starts from a 200 response with a "{}" body and changes one thing.
    /// </summary>
    public static TheoryData<string> Failures => ["5xx", "timeout", "other host", "no route", "too large"];

    [Theory]
    [MemberData(nameof(Failures))]
    public async Task A_registrar_that_fails_to_answer_makes_the_connection_test_Unreachable(string failure)
    {
        Panel panel = new(new Answering(async (request, ct) =>
        {
            HttpResponseMessage response = new(HttpStatusCode.OK) { RequestMessage = request, Content = new StringContent("{}") };
            switch (failure)
            {
                case "5xx":
                    response.StatusCode = HttpStatusCode.ServiceUnavailable;
                    break;
                case "timeout":
                    // The delay ends only when the token is cancelled, and here only the 200 ms
                    // deadline does that. The plug-in's own timeout must therefore read as
                    // Unreachable.
                    await Task.Delay(Timeout.Infinite, ct);
                    break;
                case "other host":
                    // The response claims to answer a request to another host, which must not be
                    // taken as the registrar's answer.
                    response.RequestMessage = new HttpRequestMessage(HttpMethod.Get, "https://elsewhere.example/");
                    break;
                case "no route":
                    throw new HttpRequestException("no route to host");
                case "too large":
                    // The body is 5 * 1024 * 1024 = 5,242,880 bytes.
                    response.Content = new ByteArrayContent(new byte[5 * 1024 * 1024]);
                    break;
            }

            return response;
        }), deadline: TimeSpan.FromMilliseconds(200));

        var result = await panel.Plugin.TestConnectionAsync(new RegistrarTestConnectionContext(Connection), default);

        Assert.Equal(PanelConnectionOutcome.Unreachable, result.Outcome);
    }

    [Fact]
    public async Task The_callers_cancellation_stays_a_cancellation()
    {
        // The handler never answers. The caller's token cancels after 100 ms and no deadline is
        // set, so the cancellation must propagate instead of becoming Unreachable as in the
        // timeout case.
        Panel panel = new(new Answering(async (request, ct) =>
        {
            await Task.Delay(Timeout.Infinite, ct);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }));
        using CancellationTokenSource cancel = new(TimeSpan.FromMilliseconds(100));

        await Assert.ThrowsAnyAsync<OperationCanceledException>(
            () => panel.Plugin.TestConnectionAsync(new RegistrarTestConnectionContext(Connection), cancel.Token));
    }

    /// <summary>
    /// Turns a lambda into the registrar handler, so a test can script any answer or failure.
    /// </summary>
    private sealed class Answering(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) => answer(request, ct);
    }
}
