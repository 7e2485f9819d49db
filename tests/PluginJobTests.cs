/*
 * Exercises each registrar job of the plug-in through a fresh Panel, which supplies the plug-in,
 * the shared Connection, helpers such as RegisterAsync and On, and a Requests log of every call
 * sent as method and path. Most tests first set up state by registering or transferring a domain,
 * then call one job, then read the result back through another job such as CheckAvailability,
 * CheckDomainActive, GetContact or GetDnsRecords. This shows the change really reached the
 * registrar's state. Writes are repeated with the same wish to show idempotency: the first call
 * reports Done and the repeat reports AlreadyDone.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using static Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests.Panel;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests;

/// <summary>One test a job of the plug-in, against the registrar stand-in.</summary>
public sealed class PluginJobTests
{
    /// <summary>
    /// xUnit builds a new instance of the class for every test, so each test gets its own panel and
    /// no domain, contact or record carries over between tests.
    /// </summary>
    private readonly Panel _panel = new();

    /// <summary>
    /// Always the panel's own plug-in, so every job in a test works on the same recorded state that
    /// the panel's helpers set up.
    /// </summary>
    private RealtimeRegisterRegistrarPlugin Plugin => _panel.Plugin;

    [Fact]
    public async Task CheckAvailability_reads_premium_prices_and_taken_names()
    {
        // The name is passed in mixed case, yet the assertions below still expect its premium
        // price and reason.
        var premium = await Plugin.CheckAvailabilityAsync(new RegistrarAvailabilityContext(Connection, "Gold.com"), default);
        var taken = await Plugin.CheckAvailabilityAsync(new RegistrarAvailabilityContext(Connection, "moving.com"), default);

        // Compared by value, so the currency and both amounts must match exactly: EUR, 2500 and
        // 40.
        Assert.Equal(new RegistrarPremiumPrice("EUR", 2500m, 40m), premium.Value!.PremiumPrice);
        Assert.Equal(RegistrarAvailabilityReason.Premium, premium.Value.Reason);
        // The same name the transfer tests move in, so it has to read as taken here.
        Assert.False(taken.Value!.Available);
    }

    [Fact]
    public async Task Register_orders_the_domain_and_takes_it_off_the_market()
    {
        // Two years are ordered so the expiry check below can measure the term from the current
        // time.
        var order = await _panel.RegisterAsync("my-shop.com", years: 2);
        var check = await Plugin.CheckAvailabilityAsync(new RegistrarAvailabilityContext(Connection, "my-shop.com"), default);

        Assert.Equal(ResultOutcome.Done, order.Outcome);
        Assert.False(order.Value!.Pending);
        // The window runs from one minute before now plus two years up to now plus two years. This
        // means the expiry is counted from the time of ordering, not from some fixed date.
        Assert.InRange(order.Value.ExpiresAt!.Value, DateTimeOffset.UtcNow.AddYears(2).AddMinutes(-1), DateTimeOffset.UtcNow.AddYears(2));
        // A successful registration must take the name off the market at once, without waiting for
        // a later sync.
        Assert.False(check.Value!.Available);
    }

    [Fact]
    public async Task Transfer_with_the_right_code_starts_a_pending_transfer()
    {
        // The auth code carries spaces on both sides. Success shows they are trimmed before the
        // code is compared with the one the domain expects.
        var order = await Plugin.TransferAsync(new RegistrarTransferContext(Connection, "moving.com", 1, " Move-Me-42 ", Anna), default);

        Assert.Equal(ResultOutcome.Done, order.Outcome);
        // A started transfer has no expiry yet, so ExpiresAt is null and Pending is true, while
        // the outcome is still Done.
        Assert.Equal(new RegistrarOrder("moving.com", null, true), order.Value);
    }

    [Fact]
    public async Task Renew_extends_the_expiry_by_the_years()
    {
        var registered = await _panel.RegisterAsync("my-shop.com");

        var renewed = await Plugin.RenewAsync(new RegistrarRenewContext(Connection, new RegistrarDomain("my-shop.com"), 2), default);

        // The new expiry is the registered expiry plus exactly two years, so renewal adds to the
        // current term rather than counting from today.
        Assert.Equal(registered.Value!.ExpiresAt!.Value.AddYears(2), renewed.Value!.ExpiresAt);
    }

    [Fact]
    public async Task CheckDomainActive_reports_a_held_domain_with_its_expiry()
    {
        var registered = await _panel.RegisterAsync("my-shop.com");

        // On supplies the domain-only context that the read-style jobs take, built on the shared
        // connection.
        var active = await Plugin.CheckDomainActiveAsync(On("my-shop.com"), default);
        var unknown = await Plugin.CheckDomainActiveAsync(On("nobody.com"), default);

        // The active check returns the same order value the registration gave back: name, expiry
        // and not pending.
        Assert.Equal(registered.Value, active.Value);
        // An unknown domain is reported through the NotFound outcome, not as a value that says
        // inactive.
        Assert.Equal(ResultOutcome.NotFound, unknown.Outcome);
    }

    [Fact]
    public async Task CancelTransfer_ends_the_pending_transfer()
    {
        // There must be a pending transfer before it can be cancelled.
        await Plugin.TransferAsync(new RegistrarTransferContext(Connection, "moving.com", 1, "Move-Me-42", Anna), default);

        var cancelled = await Plugin.CancelTransferAsync(On("moving.com"), default);
        var active = await Plugin.CheckDomainActiveAsync(On("moving.com"), default);

        Assert.Equal(ResultOutcome.Done, cancelled.Outcome);
        // Once cancelled, the domain is not held, so the active check refuses with OrderRefused.
        Assert.Equal(RegistrarRefusalReason.OrderRefused, active.Reason);
        // Pins down that cancelling sends a DELETE to the process resource.
        Assert.Contains("DELETE /v2/processes/1", _panel.Requests.Sent);
    }

    [Fact]
    public async Task InitiateOutgoingTransfer_lifts_the_lock()
    {
        await _panel.RegisterAsync("my-shop.com");

        // Starting an outgoing transfer has to lift the registrar lock as part of the job.
        var lifted = await Plugin.InitiateOutgoingTransferAsync(On("my-shop.com"), default);
        var unlock = await Plugin.SetRegistrarLockAsync(new RegistrarFlagContext(Connection, new RegistrarDomain("my-shop.com"), false), default);

        Assert.Equal(ResultOutcome.Done, lifted.Outcome);
        // The unlock call that follows reports AlreadyDone, which shows the lock was really lifted
        // and not just acknowledged.
        Assert.Equal(ResultOutcome.AlreadyDone, unlock.Outcome);
    }

    [Fact]
    public async Task GetEppCode_hands_out_the_domains_code()
    {
        await _panel.RegisterAsync("my-shop.com");

        var first = await Plugin.GetEppCodeAsync(On("my-shop.com"), default);
        var second = await Plugin.GetEppCodeAsync(On("my-shop.com"), default);

        // The code handed out is sixteen characters long.
        Assert.Equal(16, first.Value!.Code.Length);
        // A second read returns the same code, so reading the code does not create a new one.
        Assert.Equal(first.Value, second.Value);
    }

    [Fact]
    public async Task SetNameservers_puts_the_domain_on_the_new_servers()
    {
        await _panel.RegisterAsync("my-shop.com");
        // Uppercase letters and a trailing dot check that the servers are normalized before they
        // are sent.
        RegistrarNameserversContext context = new(Connection, new RegistrarDomain("my-shop.com"), ["NS1.Example.org.", "ns2.example.org"]);

        var set = await Plugin.SetNameserversAsync(context, default);
        // The same two servers in another order and in lowercase count as no change, so the job
        // compares normalized sets and ignores order.
        var again = await Plugin.SetNameserversAsync(context with { Nameservers = ["ns2.example.org", "ns1.example.org"] }, default);

        Assert.Equal(ResultOutcome.Done, set.Outcome);
        Assert.Equal(ResultOutcome.AlreadyDone, again.Outcome);
    }

    [Fact]
    public async Task SetAutoRenew_changes_the_flag()
    {
        // The flag starts on, so switching it off is a real change the first time.
        await _panel.RegisterAsync("my-shop.com", autoRenew: true);

        var off = await Plugin.SetAutoRenewAsync(new RegistrarFlagContext(Connection, new RegistrarDomain("my-shop.com"), false), default);
        var again = await Plugin.SetAutoRenewAsync(new RegistrarFlagContext(Connection, new RegistrarDomain("my-shop.com"), false), default);

        Assert.Equal(ResultOutcome.Done, off.Outcome);
        Assert.Equal(ResultOutcome.AlreadyDone, again.Outcome);
    }

    [Fact]
    public async Task SetWhoisPrivacy_changes_the_flag()
    {
        await _panel.RegisterAsync("my-shop.com");

        // Turning privacy on once changes it, and turning it on again must find nothing to do.
        var on = await Plugin.SetWhoisPrivacyAsync(new RegistrarFlagContext(Connection, new RegistrarDomain("my-shop.com"), true), default);
        var again = await Plugin.SetWhoisPrivacyAsync(new RegistrarFlagContext(Connection, new RegistrarDomain("my-shop.com"), true), default);

        Assert.Equal(ResultOutcome.Done, on.Outcome);
        Assert.Equal(ResultOutcome.AlreadyDone, again.Outcome);
    }

    [Fact]
    public async Task SetRegistrarLock_sets_the_lock_back()
    {
        await _panel.RegisterAsync("my-shop.com");
        // The lock is lifted first, so setting it again below is a real change.
        await Plugin.InitiateOutgoingTransferAsync(On("my-shop.com"), default);

        var locked = await Plugin.SetRegistrarLockAsync(new RegistrarFlagContext(Connection, new RegistrarDomain("my-shop.com"), true), default);
        // Lifting the lock again reports Done rather than AlreadyDone, which proves the lock set
        // above really took effect.
        var lifted = await Plugin.InitiateOutgoingTransferAsync(On("my-shop.com"), default);

        Assert.Equal(ResultOutcome.Done, locked.Outcome);
        Assert.Equal(ResultOutcome.Done, lifted.Outcome);
    }

    [Fact]
    public async Task GetContact_reads_the_registrant_back()
    {
        await _panel.RegisterAsync("my-shop.com");

        var contact = await Plugin.GetContactAsync(On("my-shop.com"), default);

        // The contact comes back equal to the submitted one, except that Phone is in the
        // +country.number form with spaces dropped.
        Assert.Equal(Anna with { Phone = "+31.201234567" }, contact.Value);
    }

    [Fact]
    public async Task SetContact_puts_the_domain_on_the_new_contact()
    {
        await _panel.RegisterAsync("my-shop.com");
        // Empty strings and a null stand for optional fields left blank. The structured phone
        // number is given in place of the text one.
        RegistrarContact bob = new("Bob", "de Vries", "Vries BV", "bob@example.net", "", "Dam 2", null, "Amsterdam", "", "1012 JS", "NL")
        {
            PhoneNumber = new RegistrarPhone("31", "20 765 4321"),
        };

        var set = await Plugin.SetContactAsync(new RegistrarContactContext(Connection, new RegistrarDomain("my-shop.com"), bob), default);
        var contact = await Plugin.GetContactAsync(On("my-shop.com"), default);

        Assert.Equal(ResultOutcome.Done, set.Outcome);
        // On reading back, the structured phone is flattened into Phone as +31.207654321, and
        // PhoneNumber comes back null.
        Assert.Equal(bob with { Phone = "+31.207654321", PhoneNumber = null }, contact.Value);
    }

    [Fact]
    public async Task GetDnsRecords_lists_the_zone()
    {
        await _panel.RegisterAsync("my-shop.com");
        // An MX record with TTL 0 and priority 10.
        await Plugin.AddDnsRecordAsync(Record("my-shop.com", new(null, RegistrarDnsRecordType.Mx, "@", "mail.my-shop.com.", 0, 10)), default);

        var records = await Plugin.GetDnsRecordsAsync(On("my-shop.com"), default);

        // The record comes back with no id, the same host and target, TTL 0 and priority 10.
        Assert.Equal([new RegistrarDnsRecord(null, RegistrarDnsRecordType.Mx, "@", "mail.my-shop.com.", 0, 10)], records.Value!);
    }

    [Fact]
    public async Task AddDnsRecord_adds_to_the_zone()
    {
        await _panel.RegisterAsync("my-shop.com");

        // The host is given in uppercase.
        var added = await Plugin.AddDnsRecordAsync(Record("my-shop.com", A("WWW", "192.0.2.10", 3600)), default);
        var records = await Plugin.GetDnsRecordsAsync(On("my-shop.com"), default);

        Assert.Equal(ResultOutcome.Done, added.Outcome);
        // Listed with the host in lowercase, so names are stored in normalized form.
        Assert.Equal([A("www", "192.0.2.10", 3600)], records.Value!);
    }

    [Fact]
    public async Task UpdateDnsRecord_replaces_the_record()
    {
        await _panel.RegisterAsync("my-shop.com");
        await Plugin.AddDnsRecordAsync(Record("my-shop.com", A("www", "192.0.2.10", 3600)), default);

        // The record to replace is named with TTL 0, yet it matches the stored record that has TTL
        // 3600, so the lookup does not compare TTLs. The new record changes both the address and
        // the TTL.
        var updated = await Plugin.UpdateDnsRecordAsync(new RegistrarDnsRecordUpdateContext(Connection, new RegistrarDomain("my-shop.com"),
            A("www", "192.0.2.10", 0), A("www", "192.0.2.20", 600)), default);
        var records = await Plugin.GetDnsRecordsAsync(On("my-shop.com"), default);

        Assert.Equal(ResultOutcome.Done, updated.Outcome);
        Assert.Equal([A("www", "192.0.2.20", 600)], records.Value!);
    }

    [Fact]
    public async Task DeleteDnsRecord_removes_the_record()
    {
        await _panel.RegisterAsync("my-shop.com");
        await Plugin.AddDnsRecordAsync(Record("my-shop.com", A("www", "192.0.2.10", 3600)), default);
        await Plugin.AddDnsRecordAsync(Record("my-shop.com", A("@", "192.0.2.10", 3600)), default);

        // Only the www record goes, although the apex record has the same address, so the host is
        // part of the match while the TTL of 0 is not.
        var deleted = await Plugin.DeleteDnsRecordAsync(new RegistrarDnsRecordRemovalContext(Connection, new RegistrarDomain("my-shop.com"), A("www", "192.0.2.10", 0)), default);
        var records = await Plugin.GetDnsRecordsAsync(On("my-shop.com"), default);

        Assert.Equal(ResultOutcome.Done, deleted.Outcome);
        Assert.Equal([A("@", "192.0.2.10", 3600)], records.Value!);
    }

    [Fact]
    public async Task GetTldPricing_is_not_supported_and_asks_nothing()
    {
        // Pricing is turned down as NotSupported.
        var pricing = await Plugin.GetTldPricingAsync(new RegistrarPricingContext(Connection), default);

        Assert.Equal(ResultOutcome.NotSupported, pricing.Outcome);
        // No request is logged, so the job answers without contacting the registrar API.
        Assert.Empty(_panel.Requests.Sent);
    }

    [Fact]
    public async Task TestConnection_tells_a_working_account_from_rejected_ones()
    {
        var connected = await Plugin.TestConnectionAsync(new RegistrarTestConnectionContext(Connection), default);
        // The positional arguments are account, key, two nulls and the test-mode flag. A wrong key
        // and an unknown account must both read as AuthFailed.
        var wrongKey = await Plugin.TestConnectionAsync(new RegistrarTestConnectionContext(new(Customer, "wrong-key", null, null, true)), default);
        var otherCustomer = await Plugin.TestConnectionAsync(new RegistrarTestConnectionContext(new("other-reseller", Key, null, null, true)), default);

        Assert.Equal(PanelConnectionOutcome.Connected, connected.Outcome);
        Assert.Equal(PanelConnectionOutcome.AuthFailed, wrongKey.Outcome);
        Assert.Equal(PanelConnectionOutcome.AuthFailed, otherCustomer.Outcome);
    }

    [Fact]
    public async Task GetStatus_tests_the_configured_account_without_showing_its_key()
    {
        // This panel is built from configuration-style settings instead of the shared connection,
        // so the status check has to find the account itself.
        Panel panel = new(settings: new Dictionary<string, string?>
        {
            ["realtimeregister:customer_handle"] = Customer,
            ["realtimeregister:api_key"] = Key,
            ["realtimeregister:test_mode"] = "True",
        });

        // GetStatus takes no connection and works from the configured settings alone.
        var status = await panel.Plugin.GetStatusAsync(default);

        Assert.True(status.Healthy);
        Assert.Contains(Customer, status.Message);
        Assert.Contains("test mode", status.Message);
        Assert.DoesNotContain(Key, status.Message);
        // Exactly one request, a credit lookup for the configured account, so the health check
        // costs a single call.
        Assert.Equal(["GET /v2/customers/demo-reseller/credit"], panel.Requests.Sent);
    }

    /// <summary>
    /// Wraps one DNS record in a context for the given domain on the shared connection.
    /// </summary>
    internal static RegistrarDnsRecordContext Record(string domain, RegistrarDnsRecord record) => new(Connection, new RegistrarDomain(domain), record);

    /// <summary>
    /// Builds an A record with no id and no priority. RuleTests also uses it through a static
    /// import.
    /// </summary>
    internal static RegistrarDnsRecord A(string host, string value, int ttl) => new(null, RegistrarDnsRecordType.A, host, value, ttl, null);
}
