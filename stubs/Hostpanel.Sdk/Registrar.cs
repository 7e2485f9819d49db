// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Results;

namespace Hostpanel.Sdk.Plugins.Registrar;

/// <summary>The registrar operations the panel calls on a registrar plug-in.</summary>
public interface IRegistrarOperationsPlugin
{
    Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(RegistrarAvailabilityContext context, CancellationToken ct);
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(RegistrarRegisterContext context, CancellationToken ct);
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(RegistrarTransferContext context, CancellationToken ct);
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(RegistrarRenewContext context, CancellationToken ct);
    Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(RegistrarDomainContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(RegistrarDomainContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(RegistrarDomainContext context, CancellationToken ct);
    Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(RegistrarDomainContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(RegistrarNameserversContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(RegistrarFlagContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(RegistrarFlagContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(RegistrarFlagContext context, CancellationToken ct);
    Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(RegistrarDomainContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(RegistrarContactContext context, CancellationToken ct);
    Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(RegistrarDomainContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(RegistrarDnsRecordContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(RegistrarDnsRecordUpdateContext context, CancellationToken ct);
    Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(RegistrarDnsRecordRemovalContext context, CancellationToken ct);
    Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(RegistrarPricingContext context, CancellationToken ct);
    Task<PanelConnectionTestResult> TestConnectionAsync(RegistrarTestConnectionContext context, CancellationToken ct);
}

/// <summary>The account settings the panel holds for a registrar.</summary>
public sealed class RegistrarConnection(string? accountName, string? apiKey, string? apiSecret, string? username, bool testMode, string? apiUrl = null)
{
    public string? AccountName { get; } = accountName;
    public string? ApiKey { get; } = apiKey;
    public string? ApiSecret { get; } = apiSecret;
    public string? Username { get; } = username;
    public bool TestMode { get; } = testMode;
    public string? ApiUrl { get; } = apiUrl;
}

/// <summary>A domain the panel holds as a service.</summary>
public sealed record RegistrarDomain(string Name);

public sealed record RegistrarPhone(string CountryCode, string Number)
{
    /// <summary>The EPP form, <c>+CC.NUMBER</c>, of the digits of each part.</summary>
    public string ToEpp() => $"+{Digits(CountryCode)}.{Digits(Number)}";

    private static string Digits(string text) => new(text.Where(char.IsAsciiDigit).ToArray());
}

public sealed record RegistrarContact(
    string FirstName,
    string LastName,
    string? Organization,
    string Email,
    string Phone,
    string Address1,
    string? Address2,
    string City,
    string State,
    string PostalCode,
    string Country)
{
    /// <summary>The number in parts, when the panel holds it that way.</summary>
    public RegistrarPhone? PhoneNumber { get; init; }
}

/// <summary>The contacts of the admin, technical and billing roles, where they differ from the registrant.</summary>
public sealed record RegistrarRoleContacts(RegistrarContact? Admin = null, RegistrarContact? Technical = null, RegistrarContact? Billing = null)
{
    public RegistrarContact AdminOr(RegistrarContact registrant) => Admin ?? registrant;
    public RegistrarContact TechnicalOr(RegistrarContact registrant) => Technical ?? registrant;
    public RegistrarContact BillingOr(RegistrarContact registrant) => Billing ?? registrant;
}

public sealed record RegistrarDnsRecord(string? Id, RegistrarDnsRecordType Type, string Host, string Value, int Ttl, int? Priority);

public sealed record RegistrarOrder(string DomainName, DateTimeOffset? ExpiresAt, bool Pending = false);

public sealed record RegistrarPremiumPrice(string Currency, decimal Price, decimal? RenewPrice);

public sealed record RegistrarAvailability(bool Available)
{
    public RegistrarAvailabilityReason? Reason { get; init; }
    public RegistrarPremiumPrice? PremiumPrice { get; init; }
}

public sealed record RegistrarEppCode(string Code);

public sealed record RegistrarTldPricing;

public sealed record RegistrarTestConnectionContext(RegistrarConnection Connection);

public sealed record RegistrarPricingContext(RegistrarConnection Connection);

public sealed record RegistrarAvailabilityContext(RegistrarConnection Connection, string DomainName);

public sealed record RegistrarDomainContext(RegistrarConnection Connection, RegistrarDomain Domain);

public sealed record RegistrarRenewContext(RegistrarConnection Connection, RegistrarDomain Domain, int Years, DateTimeOffset? CurrentExpiresAt = null);

public sealed record RegistrarNameserversContext(RegistrarConnection Connection, RegistrarDomain Domain, IReadOnlyList<string> Nameservers);

public sealed record RegistrarFlagContext(RegistrarConnection Connection, RegistrarDomain Domain, bool Enabled);

public sealed record RegistrarContactContext(RegistrarConnection Connection, RegistrarDomain Domain, RegistrarContact Contact)
{
    public RegistrarRoleContacts RoleContacts { get; init; } = new();
}

public sealed record RegistrarRegisterContext(RegistrarConnection Connection, string DomainName, int Years, RegistrarContact Contact, IReadOnlyList<string> Nameservers, bool WhoisPrivacy = false, bool AutoRenew = false)
{
    public RegistrarRoleContacts RoleContacts { get; init; } = new();
    public IReadOnlyDictionary<string, string> ExtendedAttributes { get; init; } = new Dictionary<string, string>();
}

public sealed record RegistrarTransferContext(RegistrarConnection Connection, string DomainName, int Years, string EppCode, RegistrarContact Contact, bool WhoisPrivacy = false)
{
    public RegistrarRoleContacts RoleContacts { get; init; } = new();
    public IReadOnlyDictionary<string, string> ExtendedAttributes { get; init; } = new Dictionary<string, string>();
}

public sealed record RegistrarDnsRecordContext(RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Record);

public sealed record RegistrarDnsRecordUpdateContext(RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Current, RegistrarDnsRecord Updated);

public sealed record RegistrarDnsRecordRemovalContext(RegistrarConnection Connection, RegistrarDomain Domain, RegistrarDnsRecord Record);
