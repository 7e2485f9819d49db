using System;
using System.Linq;
using System.Text;
using Hostpanel.Sdk.Plugins.Registrar;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>An account the plugin may draw on at one environment of the API.</summary>
internal sealed record RealtimeRegisterConnection
{
    public RealtimeRegisterConnection(string Customer, string ApiKey, Uri BaseUri)
    {
        this.Customer = Customer;
        this.ApiKey = ApiKey;
        this.BaseUri = BaseUri;
    }

    /// <summary>The account's login name.</summary>
    public string Customer { get; init; }

    /// <summary>The secret that authorises every call on the account.</summary>
    public string ApiKey { get; init; }

    // Where every endpoint path is joined on.
    public Uri BaseUri { get; init; }

    /// <summary>The connection a host's values make, or nothing when one of them is not usable.</summary>
    public static RealtimeRegisterConnection? TryCreate(RegistrarConnection connection)
    {
        // Trimming comes before validation, so surrounding whitespace is stripped rather than
        // refused. A null field gives no connection.
        var customer = connection.AccountName?.Trim();
        var apiKey = connection.ApiKey?.Trim();
        if (customer is null || apiKey is null || !IsHandle(customer) || !IsKey(apiKey))
        {
            return null;
        }

        var environment = connection.TestMode
            ? RealtimeRegisterEnvironment.Ote
            : RealtimeRegisterEnvironment.Production;

        // An ApiUrl that does not name this environment's host gives null, so a test-mode account
        // cannot be pointed at the production host.
        return ResolveBase(connection.ApiUrl, environment) is { } baseUri
            ? new RealtimeRegisterConnection(customer, apiKey, baseUri)
            : null;
    }

    // A login name or handle: 3 to 40 letters, digits or '-', '.', '@', '_'.
    public static bool IsHandle(string text) =>
        text.Length is >= RealtimeRegisterLimits.MinHandleLength and <= RealtimeRegisterLimits.MaxHandleLength
        && text.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '.' or '@' or '_');

    // At most 256 characters, each a letter, a digit or one of '+', '/', '=', '_', '-'.
    private static bool IsKey(string text) =>
        text.Length is >= RealtimeRegisterLimits.MinLength and <= RealtimeRegisterLimits.MaxApiKeyLength
        && text.All(character => char.IsAsciiLetterOrDigit(character) || character is '+' or '/' or '=' or '_' or '-');

    // The environment's host, or one a host pointed this plugin at: https only, the default port, nothing after the host but a trailing slash.
    private static Uri? ResolveBase(string? apiUrl, RealtimeRegisterEnvironment environment)
    {
        var host = RealtimeRegisterEndpoints.HostOf(environment);
        // Even when an ApiUrl is accepted, this built URI is returned, not the parsed one, so the
        // calls only ever see the environment's own host in one form.
        var built = new Uri(Uri.UriSchemeHttps + Uri.SchemeDelimiter + host + '/');
        if (string.IsNullOrWhiteSpace(apiUrl))
        {
            return built;
        }

        return Uri.TryCreate(apiUrl.Trim(), UriKind.Absolute, out var parsed)
               && parsed.Scheme == Uri.UriSchemeHttps
               && parsed.IsDefaultPort
               && parsed.UserInfo.Length == 0
               && parsed.AbsolutePath == "/"
               && parsed.Query.Length == 0
               && parsed.Fragment.Length == 0
               && string.Equals(parsed.Host, host, StringComparison.OrdinalIgnoreCase)
            ? built
            : null;
    }

    /// <summary>
    /// The key is always printed as "***", so logging or formatting the connection never shows the
    /// secret.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Customer = ").Append(Customer);
        builder.Append(", ApiKey = ").Append("***");
        builder.Append(", BaseUri = ").Append(BaseUri);

        return true;
    }
}
