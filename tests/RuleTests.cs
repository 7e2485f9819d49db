/*
 * Pins down the rules the jobs depend on by calling them directly, without a panel: host-name and
 * nameserver normalization, DNS record matching, acceptance and zone rewriting, phone formatting,
 * error classification, connection validation and contact handles. In each theory row an input is
 * paired with the expected result, and null means the input is refused. The zone tests use full
 * records in the registrar's form and compare them with the relative records the plug-in shows, so
 * they show how the two forms map onto each other.
 */
using System.Net;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Mapping;
using static Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests.PluginJobTests;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests;

/// <summary>The rules the jobs rest on: names, DNS records, phone numbers, error classification and the connection's checks.</summary>
public sealed class RuleTests
{
    /// <summary>
    /// TryParse may return null, and this field forces it to non-null. If "example.com" ever failed
    /// to parse, every test using Shop would fail.
    /// </summary>
    private static readonly RealtimeRegisterDomainName Shop = RealtimeRegisterDomainName.TryParse("example.com")!;

    /// <summary>
    /// Rows show trimming, lowercasing, the removal of trailing dots (even two) and acceptance of
    /// punycode labels. A single label, a leading hyphen, an underscore, an empty label and empty
    /// text are refused.
    /// </summary>
    [Theory]
    [InlineData(" Example.COM.. ", "example.com")]
    [InlineData("xn--bcher-kva.example", "xn--bcher-kva.example")]
    [InlineData("localhost", null)]
    [InlineData("-shop.com", null)]
    [InlineData("my_shop.com", null)]
    [InlineData("shop..com", null)]
    [InlineData("", null)]
    public void Host_names_are_normalized_or_refused(string text, string? expected) =>
        Assert.Equal(expected, RealtimeRegisterHostName.Normalize(text));

    [Fact]
    public void Host_name_limits_nameserver_sets_and_record_names()
    {
        // One label of 63 characters plus three more of 63, joined by dots, makes 255 characters.
        // Every label is within its own limit, so this refusal comes from the total length.
        Assert.Null(RealtimeRegisterHostName.Normalize(new string('a', 63) + "." + string.Join('.', Enumerable.Repeat(new string('b', 63), 3))));
        // A single label of 64 characters is refused.
        Assert.Null(RealtimeRegisterHostName.Normalize(new string('a', 64) + ".com"));
        // The two entries become the same once case and the trailing dot are removed, and that
        // duplicate makes the whole set null.
        Assert.Null(RealtimeRegisterHostName.NormalizeServers(["ns1.example.net", "NS1.Example.net."]));
        // A set of eleven servers is refused as a whole.
        Assert.Null(RealtimeRegisterHostName.NormalizeServers(Enumerable.Range(1, 11).Select(n => $"ns{n}.example.net")));
        Assert.Equal(["ns1.example.net"], RealtimeRegisterHostName.NormalizeServers(["NS1.example.net."])!);
        // The comparison ignores both the order and the letter case of the servers.
        Assert.True(RealtimeRegisterHostName.SameServers(["NS2.example.net", "ns1.example.net"], ["ns1.example.net", "ns2.example.net"]));
        // Repeats still count, so a list with one server twice does not match the two-server set.
        Assert.False(RealtimeRegisterHostName.SameServers(["ns1.example.net", "ns2.example.net"], ["ns1.example.net", "ns1.example.net", "ns2.example.net"]));
        // Record names accept the apex @, a wildcard, underscore labels and relative names with
        // several labels.
        Assert.All(["@", "*", "_sip._tcp", "www.eu"], name => Assert.True(RealtimeRegisterHostName.IsRecordName(name)));
        // Refused: an empty name, a space, an empty label, a trailing dot and a label of 64
        // characters.
        Assert.All(["", "a b", "www..eu", "mail.", new string('a', 64)], name => Assert.False(RealtimeRegisterHostName.IsRecordName(name)));
    }

    [Fact]
    public void Dns_records_match_by_type_host_value_and_priority()
    {
        RegistrarDnsRecord mx = new(null, RegistrarDnsRecordType.Mx, "@", "Mail.Example.com.", 3600, 10);
        RegistrarDnsRecord txt = new(null, RegistrarDnsRecordType.Txt, "@", "v=spf1 -all", 0, null);

        // Matching ignores the TTL, a trailing dot and the case of the MX target.
        Assert.True(RealtimeRegisterDnsRecords.Same(mx, mx with { Value = "mail.example.com", Ttl = 60 }));
        // The priority is part of the match.
        Assert.False(RealtimeRegisterDnsRecords.Same(mx, mx with { Priority = 20 }));
        // The host is compared without regard to case.
        Assert.True(RealtimeRegisterDnsRecords.Same(A("www", "192.0.2.1", 0), A("WWW", "192.0.2.1", 0)));
        // TXT values are compared with case, since "V=SPF1" does not match "v=spf1".
        Assert.False(RealtimeRegisterDnsRecords.Same(txt, txt with { Value = "V=SPF1 -all" }));
        // Satisfies does take the TTL into account: a record with TTL 60 does not satisfy one with
        // 3600.
        Assert.False(RealtimeRegisterDnsRecords.Satisfies(mx, mx with { Ttl = 60 }));
        // A record with TTL 0 still satisfies the one with 3600.
        Assert.True(RealtimeRegisterDnsRecords.Satisfies(mx, mx with { Ttl = 0 }));
        // An MX record needs a priority, and 65536 is out of range.
        Assert.False(RealtimeRegisterDnsRecords.IsAcceptable(mx with { Priority = null }));
        Assert.False(RealtimeRegisterDnsRecords.IsAcceptable(mx with { Priority = 65536 }));
        // A newline in a value is refused, and so is a negative TTL.
        Assert.False(RealtimeRegisterDnsRecords.IsAcceptable(txt with { Value = "a\nb" }));
        Assert.False(RealtimeRegisterDnsRecords.IsAcceptable(A("www", "192.0.2.1", -1)));
        // A priority on a TXT record is tolerated, not refused.
        Assert.True(RealtimeRegisterDnsRecords.IsAcceptable(txt with { Priority = 5 }));
    }

    [Fact]
    public void Zone_reading_and_rewriting_keeps_what_it_does_not_touch()
    {
        RealtimeRegisterZoneRecord apex = new("example.com", "A", "192.0.2.1", 3600, null);
        RealtimeRegisterZoneRecord www = new("www.example.com", "A", "192.0.2.1", null, null);
        // This name ends in example.com but belongs to another domain, so the rules must not treat
        // it as part of Shop's zone.
        RealtimeRegisterZoneRecord foreign = new("www.badexample.com", "A", "192.0.2.1", null, null);
        // The SOA record must stay hidden from the list and be kept when the zone is rewritten.
        RealtimeRegisterZoneRecord soa = new("example.com", "SOA", "ns1.example.net. admin.example.com.", null, null);
        IReadOnlyList<RealtimeRegisterZoneRecord> zone = [apex, www, www, foreign, soa];

        // In Visible, the apex becomes "@", a null TTL becomes 0 and duplicates are kept, while
        // the foreign and SOA records are dropped.
        Assert.Equal([A("@", "192.0.2.1", 3600), A("www", "192.0.2.1", 0), A("www", "192.0.2.1", 0)], RealtimeRegisterDnsRecords.Visible(zone, Shop));
        // Without removes every matching copy, here both www records, and leaves the rest in its
        // original order.
        Assert.Equal([apex, foreign, soa], RealtimeRegisterDnsRecords.Without(zone, Shop, A("www", "192.0.2.1", 0)));
        // Replaced puts the new record where the first match stood and drops the second copy.
        Assert.Equal([apex, new("www.example.com", "A", "192.0.2.9", 60, null), foreign, soa],
            RealtimeRegisterDnsRecords.Replaced(zone, Shop, A("www", "192.0.2.1", 0), A("www", "192.0.2.9", 60)));
        // When the replacement already exists, here the apex record, the match is only removed, so
        // no duplicate is added.
        Assert.Equal([apex, foreign, soa], RealtimeRegisterDnsRecords.Replaced(zone, Shop, A("www", "192.0.2.1", 0), A("@", "192.0.2.1", 3600)));
        // ToZone lowercases the host, adds the domain to it, trims the value and turns a TTL of 0
        // into null.
        Assert.Equal(new RealtimeRegisterZoneRecord("mail.example.com", "A", "192.0.2.5", null, null),
            RealtimeRegisterDnsRecords.ToZone(A("MAIL", " 192.0.2.5 ", 0), Shop));
    }

    /// <summary>
    /// Accepted numbers become +country.digits with spaces, parentheses and hyphens removed.
    /// Refused: no plus sign, no dot, an empty country code, four country digits, a space inside
    /// the country code, the letter O, and fourteen subscriber digits.
    /// </summary>
    [Theory]
    [InlineData("+31.20 123 4567", "+31.201234567")]
    [InlineData(" +1.(555) 010-9999 ", "+1.5550109999")]
    [InlineData("31.201234567", null)]
    [InlineData("+31201234567", null)]
    [InlineData("+.5", null)]
    [InlineData("+1234.5", null)]
    [InlineData("+3 1.20", null)]
    [InlineData("+31.2O", null)]
    [InlineData("+31.12345678901234", null)]
    public void Phone_numbers_take_the_epp_shape(string text, string? expected) =>
        Assert.Equal(expected, RealtimeRegisterPhone.Normalize(text));

    [Fact]
    public void A_structured_phone_number_wins_over_the_text_one()
    {
        RegistrarContact contact = Panel.Anna with { PhoneNumber = new RegistrarPhone("44", "20 7946 0000") };

        // When the structured number is set, it is used in place of the contact's text phone.
        Assert.Equal("+44.2079460000", RealtimeRegisterPhone.From(contact));
        // A structured number that is too long gives null; the text phone is not used as a
        // fallback.
        Assert.Null(RealtimeRegisterPhone.From(contact with { PhoneNumber = new RegistrarPhone("44", "1234567890123456") }));
    }

    /// <summary>
    /// A 401 or 403 is always AccessDenied, whatever the type. Absence maps to NotFound only when
    /// absenceIsKnown is true; otherwise a 404 gives null and ObjectDoesNotExist gives
    /// InvalidRequest. An unknown type on a 400 is InvalidRequest, and null means the refusal is
    /// left unclassified.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, null, false, RealtimeRegisterFailure.AccessDenied)]
    [InlineData(HttpStatusCode.Forbidden, "ObjectExists", false, RealtimeRegisterFailure.AccessDenied)]
    [InlineData(HttpStatusCode.NotFound, null, true, RealtimeRegisterFailure.NotFound)]
    [InlineData(HttpStatusCode.NotFound, null, false, null)]
    [InlineData(HttpStatusCode.BadRequest, "ObjectDoesNotExist", true, RealtimeRegisterFailure.NotFound)]
    [InlineData(HttpStatusCode.BadRequest, "ObjectDoesNotExist", false, RealtimeRegisterFailure.InvalidRequest)]
    [InlineData(HttpStatusCode.BadRequest, "NoContractException", false, RealtimeRegisterFailure.AccessDenied)]
    [InlineData(HttpStatusCode.BadRequest, "ObjectStatusProhibitsOperation", false, RealtimeRegisterFailure.StateConflict)]
    [InlineData(HttpStatusCode.BadRequest, "SomethingNew", false, RealtimeRegisterFailure.InvalidRequest)]
    [InlineData(HttpStatusCode.Conflict, "ObjectExists", false, null)]
    public void Refusals_are_classified_by_status_and_type(HttpStatusCode status, string? type, bool absenceIsKnown, object? expected) =>
        Assert.Equal((RealtimeRegisterFailure?)expected, RealtimeRegisterFailures.Classify(new RealtimeRegisterError(status, type), absenceIsKnown));

    [Fact]
    public void Error_bodies_yield_a_type_only_in_the_documented_shape()
    {
        // Only the property named exactly "Type" is read, and only a PascalCase word counts as a
        // type. Other casing, other forms and bodies that are not JSON all give a null type
        // instead of throwing.
        Assert.Equal("ObjectExists", RealtimeRegisterErrorReader.Read(HttpStatusCode.BadRequest, """{"Type":"ObjectExists"}""").Type);
        Assert.Null(RealtimeRegisterErrorReader.Read(HttpStatusCode.BadRequest, """{"type":"ObjectExists"}""").Type);
        Assert.Null(RealtimeRegisterErrorReader.Read(HttpStatusCode.BadRequest, """{"Type":"object-exists"}""").Type);
        Assert.Null(RealtimeRegisterErrorReader.Read(HttpStatusCode.BadRequest, "<html>").Type);
    }

    /// <summary>
    /// Rows show that the account and key are trimmed and that the base address follows the test
    /// flag. An explicit address is normalized, and it is refused if it does not match the flag or
    /// has another scheme, a port, a path or user info. A handle that is too short or contains a
    /// space, an empty key, a key with a semicolon and a null account are refused too.
    /// </summary>
    [Theory]
    [InlineData(" demo-reseller ", " key+/= ", false, null, "https://api.yoursrs.com/")]
    [InlineData("demo-reseller", "key", true, null, "https://api.yoursrs-ote.com/")]
    [InlineData("demo-reseller", "key", true, "https://API.yoursrs-ote.com", "https://api.yoursrs-ote.com/")]
    [InlineData("demo-reseller", "key", true, "https://api.yoursrs.com/", null)]
    [InlineData("demo-reseller", "key", false, "http://api.yoursrs.com/", null)]
    [InlineData("demo-reseller", "key", false, "https://api.yoursrs.com:8443/", null)]
    [InlineData("demo-reseller", "key", false, "https://api.yoursrs.com/v2", null)]
    [InlineData("demo-reseller", "key", false, "https://user@api.yoursrs.com/", null)]
    [InlineData("ab", "key", false, null, null)]
    [InlineData("demo reseller", "key", false, null, null)]
    [InlineData("demo-reseller", "", false, null, null)]
    [InlineData("demo-reseller", "key;", false, null, null)]
    [InlineData(null, "key", false, null, null)]
    public void A_connection_is_made_only_from_usable_settings(string? account, string? key, bool test, string? apiUrl, string? expectedBase)
    {
        // The positional arguments are account, key, two nulls, the test flag and the API address.
        RealtimeRegisterConnection? connection = RealtimeRegisterConnection.TryCreate(new RegistrarConnection(account, key, null, null, test, apiUrl));

        Assert.Equal(expectedBase, connection?.BaseUri.ToString());
        // The connection's text form must never include the key.
        Assert.DoesNotContain("key", connection?.ToString() ?? "");
    }

    [Fact]
    public void Contacts_get_stable_handles_and_roles_are_held_by_one_handle_each()
    {
        RealtimeRegisterContact anna = RealtimeRegisterContact.TryFrom(Panel.Anna)!;
        // Four role handles, with the third slot held by a separate handle.
        RealtimeRegisterContactHandles handles = new(anna.Handle, anna.Handle, "hp-tech", anna.Handle);
        RealtimeRegisterDomainInfo info = new(Shop, anna.Handle,
            [new("ADMIN", anna.Handle), new("BILLING", anna.Handle), new("TECH", "hp-tech")], [], [], false, false, "code", null);

        // The country is trimmed and case-folded before the handle is derived, so the handle stays
        // the same.
        Assert.Equal(anna.Handle, RealtimeRegisterContact.TryFrom(Panel.Anna with { Country = " nl " })!.Handle);
        // Changing the city gives a new handle, so the handle depends on the contact's contents.
        Assert.NotEqual(anna.Handle, RealtimeRegisterContact.TryFrom(Panel.Anna with { City = "Utrecht" })!.Handle);
        // A handle is "hp-" followed by 32 lowercase hex digits.
        Assert.Matches("^hp-[0-9a-f]{32}$", anna.Handle);
        // An email whose domain has a single label is refused.
        Assert.Null(RealtimeRegisterContact.TryFrom(Panel.Anna with { Email = "a@b" }));
        // Each role is held by exactly the expected handle.
        Assert.True(handles.AreHeldBy(info));
        // A second TECH handle breaks the match, and so does a different registrant.
        Assert.False(handles.AreHeldBy(info with { Contacts = [.. info.Contacts, new("TECH", "hp-other")] }));
        Assert.False(handles.AreHeldBy(info with { Registrant = "hp-other" }));
        // WithLock keeps the other words in order, removes every lock word and, when locking, adds
        // one lock word at the end.
        Assert.Equal(["A", "B", RealtimeRegisterStatusWords.ClientTransferProhibited],
            RealtimeRegisterStatusWords.WithLock(["A", RealtimeRegisterStatusWords.ClientTransferProhibited, "B", RealtimeRegisterStatusWords.ClientTransferProhibited], true));
    }
}
