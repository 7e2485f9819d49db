/*
 * Builds one API client over the panel transport, with a response deadline and a clock, and hands
 * it to a domain loader, a contact provisioner and four operation groups that share those
 * instances. Each public registrar method forwards its context and cancellation token unchanged to
 * one group, so the behaviour of an operation lives in that group. Tld pricing is answered as not
 * supported without any call. The status report reads its connection details from configuration,
 * runs the same connection test as the hoster's test button, and turns the outcome into a report.
 */
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Hostpanel.Sdk.Plugins.Provisioning;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister;

/// <summary>
/// Realtime Register as a domain registrar: availability, register, transfer,
/// renew, contacts and DNS. The operations live in the operation classes under
/// Application/; the transport is a small client (Infrastructure/).
/// </summary>
public sealed class RealtimeRegisterRegistrarPlugin
    : RegistrarProviderBase, IRegistrarOperationsPlugin, IPluginStatus
{
    /// <summary>
    /// Passed to the base constructor as this provider's identifier, so changing it changes how the
    /// plugin is known to the panel.
    /// </summary>
    public const string PluginId = "realtimeregister";

    /// <summary>
    /// All four groups receive the same client instance built in the constructor, so they share its
    /// transport, deadline and clock.
    /// </summary>
    private readonly RealtimeRegisterOrderOperations _orders;
    private readonly RealtimeRegisterSettingsOperations _settings;
    private readonly RealtimeRegisterDnsOperations _dns;
    private readonly RealtimeRegisterAccountOperations _account;

    /// <summary>
    /// Supplies the default response deadline from RealtimeRegisterLimits and the system clock,
    /// then delegates to the internal constructor.
    /// </summary>
    public RealtimeRegisterRegistrarPlugin(IConfiguration configuration, ILogger<RealtimeRegisterRegistrarPlugin> logger, IPanelTransport transport)
        : this(configuration, logger, transport,
            RealtimeRegisterLimits.ResponseDeadline, TimeProvider.System)
    {
    }

    // internal: lets the deadline and the clock be supplied.
    internal RealtimeRegisterRegistrarPlugin(IConfiguration configuration,
        ILogger<RealtimeRegisterRegistrarPlugin> logger, IPanelTransport transport,
        TimeSpan deadline, TimeProvider time)
        : base(PluginId, configuration, logger)
    {
        // The deadline and clock are handed to the HTTP layer, so every request made by any
        // operation group is bound by them; the logger is shared with the client.
        RealtimeRegisterApiClient client = new(new RealtimeRegisterHttp(transport, deadline, time), logger);
        // Built once and shared by the order, settings and DNS groups.
        RealtimeRegisterDomainLoader domains = new(client);
        // Shared by the order and settings groups, the two that work with contacts.
        RealtimeRegisterContactProvisioner contacts = new(client);
        _orders = new RealtimeRegisterOrderOperations(client, domains, contacts);
        _settings = new RealtimeRegisterSettingsOperations(client, domains, contacts);
        _dns = new RealtimeRegisterDnsOperations(client, domains);
        // The account group gets the logger but neither the loader nor the provisioner.
        _account = new RealtimeRegisterAccountOperations(client, logger);
    }

    /// <summary>
    /// Order group: availability, register, transfer, renew, the active check and cancelling a
    /// transfer.
    /// </summary>
    public Task<ValueResult<RegistrarAvailability, RegistrarRefusalReason>> CheckAvailabilityAsync(RegistrarAvailabilityContext context, CancellationToken ct) => _orders.CheckAvailabilityAsync(context, ct);
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(RegistrarRegisterContext context, CancellationToken ct) => _orders.RegisterAsync(context, ct);
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> TransferAsync(RegistrarTransferContext context, CancellationToken ct) => _orders.TransferAsync(context, ct);
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RenewAsync(RegistrarRenewContext context, CancellationToken ct) => _orders.RenewAsync(context, ct);
    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> CheckDomainActiveAsync(RegistrarDomainContext context, CancellationToken ct) => _orders.CheckDomainActiveAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> CancelTransferAsync(RegistrarDomainContext context, CancellationToken ct) => _orders.CancelTransferAsync(context, ct);

    /// <summary>
    /// Settings group: outgoing transfer, EPP code, nameservers, the three flags and the domain
    /// contact.
    /// </summary>
    public Task<OperationResult<RegistrarRefusalReason>> InitiateOutgoingTransferAsync(RegistrarDomainContext context, CancellationToken ct) => _settings.InitiateOutgoingTransferAsync(context, ct);
    public Task<ValueResult<RegistrarEppCode, RegistrarRefusalReason>> GetEppCodeAsync(RegistrarDomainContext context, CancellationToken ct) => _settings.GetEppCodeAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> SetNameserversAsync(RegistrarNameserversContext context, CancellationToken ct) => _settings.SetNameserversAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> SetAutoRenewAsync(RegistrarFlagContext context, CancellationToken ct) => _settings.SetAutoRenewAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> SetWhoisPrivacyAsync(RegistrarFlagContext context, CancellationToken ct) => _settings.SetWhoisPrivacyAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> SetRegistrarLockAsync(RegistrarFlagContext context, CancellationToken ct) => _settings.SetRegistrarLockAsync(context, ct);
    public Task<ValueResult<RegistrarContact, RegistrarRefusalReason>> GetContactAsync(RegistrarDomainContext context, CancellationToken ct) => _settings.GetContactAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> SetContactAsync(RegistrarContactContext context, CancellationToken ct) => _settings.SetContactAsync(context, ct);

    /// <summary>
    /// DNS group: reading, adding, updating and deleting records.
    /// </summary>
    public Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(RegistrarDomainContext context, CancellationToken ct) => _dns.GetDnsRecordsAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(RegistrarDnsRecordContext context, CancellationToken ct) => _dns.AddDnsRecordAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(RegistrarDnsRecordUpdateContext context, CancellationToken ct) => _dns.UpdateDnsRecordAsync(context, ct);
    public Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(RegistrarDnsRecordRemovalContext context, CancellationToken ct) => _dns.DeleteDnsRecordAsync(context, ct);

    /// <summary>
    /// Answered with an already completed task carrying NotSupported, so no request reaches the
    /// registrar.
    /// </summary>
    public Task<ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>> GetTldPricingAsync(RegistrarPricingContext context, CancellationToken ct)
        => Task.FromResult(ValueResult<IReadOnlyList<RegistrarTldPricing>, RegistrarRefusalReason>.NotSupported());

    /// <summary>
    /// Used directly by the hoster and also by GetStatusAsync below.
    /// </summary>
    public Task<PanelConnectionTestResult> TestConnectionAsync(RegistrarTestConnectionContext context, CancellationToken ct)
        => _account.TestConnectionAsync(context, ct);

    public async Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
    {
        // Test mode is on only when "test_mode" parses as the boolean true; a missing value or one
        // such as "yes" fails TryParse and gives false, and "True" or "false" parse normally.
        bool test = bool.TryParse(GetConfig("test_mode"), out bool on) && on;
        // Only the customer handle and API key come from configuration; the secret and username
        // are passed as null.
        RegistrarConnection connection = new(GetConfig("customer_handle"), GetConfig("api_key"),
            apiSecret: null, username: null, test);
        // The report is built from both the test outcome and the connection it was run with.
        return RealtimeRegisterStatusReports.From(
            await TestConnectionAsync(new RegistrarTestConnectionContext(connection), ct), connection);
    }
}
