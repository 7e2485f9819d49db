using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure.Wire;

/// <summary>
/// Wire body for <c>POST /v2/domains/{domainName}</c> (Register): customer, registrant,
/// period, auto-renew, privacy protection, name servers and per-domain
/// contacts.
/// </summary>
/// <param name="Customer">Handle of an existing customer account.</param>
/// <param name="Registrant">Handle of the registrant contact.</param>
/// <param name="Period">Registration period.</param>
/// <param name="AutoRenew">Whether the domain auto-renews at expiry.</param>
/// <param name="PrivacyProtect">Whether privacy protection is requested.</param>
/// <param name="Ns">Authoritative name servers.</param>
/// <param name="Contacts">
/// Per-domain contact entries as <c>[Role, Handle]</c> pairs; <c>null</c>
/// when none supplied.
/// </param>
internal sealed record RealtimeRegisterCreateWire(
    [property: JsonPropertyName("Customer")] string Customer,
    [property: JsonPropertyName("Registrant")] string Registrant,
    [property: JsonPropertyName("Period")] int Period,
    [property: JsonPropertyName("AutoRenew")] bool AutoRenew,
    [property: JsonPropertyName("PrivacyProtect")] bool PrivacyProtect,
    [property: JsonPropertyName("Ns")] IReadOnlyList<string>? Ns,
    [property: JsonPropertyName("Contacts")] IReadOnlyList<RealtimeRegisterDomainContactWire>? Contacts);

/// <summary>
/// Wire body for <c>POST /v2/domains/{domainName}/update</c> (UpdateDomain): name
/// servers, auto-renew, privacy protection, status, registrant and contacts.
/// </summary>
/// <param name="Ns">Replacement name-server set, or null to leave unchanged.</param>
/// <param name="AutoRenew">New auto-renew flag, or null to leave unchanged.</param>
/// <param name="PrivacyProtect">New privacy-protect flag, or null to leave unchanged.</param>
/// <param name="Status">New status value(s), or null to leave unchanged.</param>
/// <param name="Registrant">Replacement registrant handle, or null to leave unchanged.</param>
/// <param name="Contacts">Replacement role→handle set, or null to leave unchanged.</param>
internal sealed record RealtimeRegisterDomainUpdateWire(
    [property: JsonPropertyName("Ns")] IReadOnlyList<string>? Ns,
    [property: JsonPropertyName("AutoRenew")] bool? AutoRenew,
    [property: JsonPropertyName("PrivacyProtect")] bool? PrivacyProtect,
    [property: JsonPropertyName("Status")] IReadOnlyList<string>? Status,
    [property: JsonPropertyName("Registrant")] string? Registrant,
    [property: JsonPropertyName("Contacts")] IReadOnlyList<RealtimeRegisterDomainContactWire>? Contacts);

/// <summary>
/// Wire body for <c>GET /v2/domains/{domainName}</c> (GetDomain). Only the
/// members read by the plugin are declared.
/// </summary>
/// <param name="DomainName">Domain name as returned by the registrar.</param>
/// <param name="Registrant">Registrant contact handle.</param>
/// <param name="PrivacyProtect">Whether privacy protection holds.</param>
/// <param name="Status">Domain status flags.</param>
/// <param name="Authcode">Authorisation code.</param>
/// <param name="AutoRenew">Whether the domain auto-renews.</param>
/// <param name="Ns">Authoritative name servers.</param>
/// <param name="ExpiryDate">Expiry timestamp.</param>
/// <param name="Contacts">Per-domain <c>{Role, Handle}</c> contact pairs; null when absent.</param>
internal sealed record RealtimeRegisterDomainWire(
    [property: JsonPropertyName("DomainName")] string? DomainName,
    [property: JsonPropertyName("Registrant")] string? Registrant,
    [property: JsonPropertyName("PrivacyProtect")] bool? PrivacyProtect,
    [property: JsonPropertyName("Status")] IReadOnlyList<string>? Status,
    [property: JsonPropertyName("Authcode")] string? Authcode,
    [property: JsonPropertyName("AutoRenew")] bool? AutoRenew,
    [property: JsonPropertyName("Ns")] IReadOnlyList<string>? Ns,
    [property: JsonPropertyName("ExpiryDate")] System.DateTimeOffset? ExpiryDate,
    [property: JsonPropertyName("Contacts")] IReadOnlyList<RealtimeRegisterDomainContactWire>? Contacts);
