/*
 * Builds the plug-in the way the panel does, over an HTTP handler. By default that handler is a
 * fresh RealtimeRegisterStandIn loaded from registrar.json in the test output folder, so registrar
 * state such as credit and domains never carries over between Panel instances. Counter wraps
 * whatever handler is used and records each request.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using RealtimeRegister.StandIn;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Tests;

/// <summary>The panel's part in a test: the plug-in, made as the panel makes it, over a fresh registrar stand-in.</summary>
internal sealed class Panel
{
    public const string Customer = "demo-reseller";
    public const string Key = "demo-key-0001";

    public static readonly RegistrarConnection Connection = new(Customer, Key, null, null, true);

    public static readonly RegistrarContact Anna = new("Anna", "Lee", null, "anna@example.net", "+31.20 123 4567",
        "Main Street 1", null, "Amsterdam", "NH", "1011 AB", "NL");

    public Panel(HttpMessageHandler? registrar = null, IDictionary<string, string?>? settings = null, TimeSpan? deadline = null)
    {
        // Counter sits outermost, so a request is recorded before the inner handler answers or
        // throws. A request that fails still shows in Sent.
        Requests = new Counter { InnerHandler = registrar ?? RealtimeRegisterStandIn.Load(Path.Combine(AppContext.BaseDirectory, "registrar.json")) };
        IConfiguration configuration = new ConfigurationBuilder().AddInMemoryCollection(settings ?? new Dictionary<string, string?>()).Build();
        StandInPanelTransport transport = new(Requests);
        // The overload that takes a limit and a TimeProvider is used only when a deadline is
        // given. Otherwise the plug-in is built with its shorter constructor.
        Plugin = deadline is { } limit
            ? new RealtimeRegisterRegistrarPlugin(configuration, NullLogger<RealtimeRegisterRegistrarPlugin>.Instance, transport, limit, TimeProvider.System)
            : new RealtimeRegisterRegistrarPlugin(configuration, NullLogger<RealtimeRegisterRegistrarPlugin>.Instance, transport);
    }

    public RealtimeRegisterRegistrarPlugin Plugin { get; }

    /// <summary>Every request the plug-in sent, as "METHOD path".</summary>
    public Counter Requests { get; }

    public static RegistrarDomainContext On(string domain) => new(Connection, new RegistrarDomain(domain));

    public Task<ValueResult<RegistrarOrder, RegistrarRefusalReason>> RegisterAsync(
        string domain, int years = 1, bool autoRenew = false) =>
        Plugin.RegisterAsync(new RegistrarRegisterContext(Connection, domain, years, Anna, ["ns1.example.net"], AutoRenew: autoRenew), default);

    public sealed class Counter : DelegatingHandler
    {
        public List<string> Sent { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // Only the method and path are kept, not the query or body, so tests match strings
            // such as "POST /v2/domains/my-shop.com".
            Sent.Add($"{request.Method} {request.RequestUri!.AbsolutePath}");
            return base.SendAsync(request, ct);
        }
    }
}
