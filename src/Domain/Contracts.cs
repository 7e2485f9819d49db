using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

/// <summary>
/// Realtime Register's published limits, enforced locally before a request is ever sent.
/// </summary>
internal static class RealtimeRegisterLimits
{
    public const int MinLength = 1;

    public const int MinYears = 1;
    public const int MaxYears = 10;
    public const int MonthsPerYear = 12;
    public const int MaxNameservers = 10;

    /// <summary>RFC 1035: 253 characters in presentation form, 63 per dot-separated label.</summary>
    public const int MaxNameLength = 253;

    public const int MaxLabelLength = 63;

    public const int MinHandleLength = 3;

    public const int MaxHandleLength = 40;

    public const int MaxApiKeyLength = 256;
    public const int MaxAuthCodeLength = 64;
    public const int MaxAddressLines = 3;
    public const int MaxContactText = 255;
    public const int MaxPostalCode = 16;

    public const int MinEmailLength = 6;

    /// <summary>The API reports every amount in cents.</summary>
    public static readonly decimal CentsPerUnit = 100;

    /// <summary>The largest response that will be buffered: four mebibytes.</summary>
    public const int MaxResponseBytes = 4 * 1024 * 1024;

    /// <summary>The most time a single call to the API may take.</summary>
    public static readonly TimeSpan ResponseDeadline = TimeSpan.FromSeconds(30);
}

/// <summary>
/// Registrable domain name: at least two LDH labels, 63 characters or less each, 253 in total,
/// holding no underscore. Stored lower case, without a trailing dot.
/// </summary>
internal sealed record RealtimeRegisterDomainName(string Name)
{
    public static RealtimeRegisterDomainName? TryParse(string? text)
    {
        string? normal = RealtimeRegisterHostName.Normalize(text);
        // The positional constructor checks nothing, so only values built here are known to be
        // normalized.
        return normal is null ? null : new RealtimeRegisterDomainName(normal);
    }
}

/// <summary>
/// Host and record names: LDH labels split by dots, or the apex marker alone.
/// </summary>
internal static class RealtimeRegisterHostName
{
    /// <summary>The marker for the zone's own name.</summary>
    public const string Apex = "@";

    private const string Wildcard = "*";

    /// <summary>
    /// One LDH label: 1 to 63 characters made of ASCII letters, digits and hyphens, holding
    /// neither a first nor a last hyphen.
    /// </summary>
    public static bool IsLabel(string label) =>
        label.Length is >= 1 and <= RealtimeRegisterLimits.MaxLabelLength
        && label[0] != '-'
        && label[^1] != '-'
        && label.All(character => char.IsAsciiLetterOrDigit(character) || character == '-');

    /// <summary>
    /// The name as it is stored and sent: trimmed, a trailing dot removed, lower-cased. Null
    /// when nothing is left, the whole is past 253 characters, or it is not two or more labels.
    /// </summary>
    public static string? Normalize(string? text)
    {
        // TrimEnd strips every trailing dot, so "Example.COM.." becomes "example.com". Trimming
        // happens before the length check, so surrounding spaces never count toward the 253.
        string? trimmed = text?.Trim().TrimEnd('.').ToLowerInvariant();
        if (string.IsNullOrEmpty(trimmed) || trimmed.Length > RealtimeRegisterLimits.MaxNameLength)
        {
            return null;
        }

        // Leading, doubled or trailing-after-trim dots yield empty labels, which IsLabel rejects.
        // A single label such as "localhost" is refused by the count check.
        string[] labels = trimmed.Split('.');
        return labels.Length >= 2 && labels.All(IsLabel) ? trimmed : null;
    }

    /// <summary>
    /// Every server normalized, or none at all: a name nothing can parse is not a name the
    /// registrar should be asked to store. Duplicates within the set are a client error too.
    /// </summary>
    public static IReadOnlyList<string>? NormalizeServers(IEnumerable<string> servers)
    {
        List<string> normalized = [];
        foreach (string server in servers)
        {
            string? normal = Normalize(server);
            // Duplicates are compared after normalizing, so "NS1.Example.com" and
            // "ns1.example.com." collide and the whole set is refused.
            if (normal is null || normalized.Contains(normal))
            {
                return null;
            }

            normalized.Add(normal);
        }

        // The count is checked only after the loop. Eleven valid servers return null, and an empty
        // input returns an empty list rather than null.
        return normalized.Count <= RealtimeRegisterLimits.MaxNameservers ? normalized : null;
    }

    /// <summary>
    /// Same servers in any order: the first set is normalized and compared against the second.
    /// </summary>
    public static bool SameServers(IReadOnlyList<string> first, IReadOnlyList<string> second)
    {
        // Only the first list is normalized, and unparseable names are kept as given. The second
        // list must already be in stored form to match.
        HashSet<string> left = first.Select(server => Normalize(server) ?? server)
        .ToHashSet(StringComparer.Ordinal);
        // SetEquals alone ignores repeats. The count check makes a repeated entry in the second
        // list a mismatch, e.g. {a, b} against [a, a, b].
        return left.Count == second.Count && left.SetEquals(second);
    }

    /// <summary>
    /// One record's name: the apex marker, or labels that are each a valid record label, at
    /// most 253 characters in total.
    /// </summary>
    public static bool IsRecordName(string host) =>
        host is { Length: > 0 } && host.Length <= RealtimeRegisterLimits.MaxNameLength
        && (host == Apex || host.Split('.').All(IsRecordLabel));

    /// <summary>
    /// A wildcard, or 1 to 63 ASCII letters, digits, hyphens and underscores; the underscore
    /// admits service and protocol labels such as _sip._tcp.
    /// </summary>
    private static bool IsRecordLabel(string label) =>
        label == Wildcard || label is { Length: >= 1 and <= RealtimeRegisterLimits.MaxLabelLength }
        && label.All(
            character => char.IsAsciiLetterOrDigit(character)
                         || character is '-' or '_');
}

/// <summary>
/// The changes to apply to a domain; a null member is left as it is.
/// </summary>
internal sealed record RealtimeRegisterDomainChange(
    IReadOnlyList<string>? Nameservers = null,
    bool? AutoRenew = null,
    bool? Privacy = null,
    IReadOnlyList<string>? Statuses = null,
    RealtimeRegisterContactHandles? Handles = null);

/// <summary>
/// One contact participating in a domain: its role and the handle the operator bound it to.
/// </summary>
internal sealed record RealtimeRegisterDomainContact(
    string Role,
    string Handle);

/// <summary>
/// What the registry reports about a delegated domain.
/// </summary>
internal sealed record RealtimeRegisterDomainInfo(
    RealtimeRegisterDomainName Name,
    string Registrant,
    IReadOnlyList<RealtimeRegisterDomainContact> Contacts,
    IReadOnlyList<string> Nameservers,
    IReadOnlyList<string> Statuses,
    bool AutoRenew,
    bool Privacy,
    string? AuthCode,
    DateTimeOffset? ExpiresAt)
{
    public bool Locked => RealtimeRegisterStatusWords.IsLocked(Statuses);
    public bool IsPending => RealtimeRegisterStatusWords.IsPending(Statuses);

    /// <summary>
    /// Replaces the record's generated ToString body so the auth code never reaches logs.
    /// Registrant, Contacts and Nameservers are left out of the output.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Name = ").Append(Name.Name);
        builder.Append(", Statuses = ").Append(string.Join(',', Statuses));
        builder.Append(", AutoRenew = ").Append(AutoRenew);
        builder.Append(", Privacy = ").Append(Privacy);
        builder.Append(", AuthCode = ").Append(
            "***");
        builder.Append(", ExpiresAt = ").Append(ExpiresAt);
        return true;
    }
}

/// <summary>
/// The registry's answer to a registration, transfer or renewal. A pending order carries no
/// expiry, so it is an empty option rather than a date.
/// </summary>
internal sealed record RealtimeRegisterOrderResult(bool Completed, DateTimeOffset? ExpiresAt);

internal static class RealtimeRegisterPeriod
{
    /// <summary>
    /// Months for a whole-year period of one to ten years, or null outside that range.
    /// </summary>
    public static int? MonthsOf(int years) =>
        years is >= RealtimeRegisterLimits.MinYears and <= RealtimeRegisterLimits.MaxYears
            ? years * RealtimeRegisterLimits.MonthsPerYear
            : null;
}

internal static class RealtimeRegisterMoney
{
    /// <summary>
    /// The API reports every amount in cents; the plugin works in major units.
    /// </summary>
    public static decimal FromCents(long cents) => cents / RealtimeRegisterLimits.CentsPerUnit;
}

internal static class RealtimeRegisterEndpoints
{
    public const string ProductionHost = "api.yoursrs.com";
    public const string OteHost = "api.yoursrs-ote.com";

    /// <summary>
    /// An enum value cast from an undefined integer falls through to the exception instead of
    /// picking a host.
    /// </summary>
    public static string HostOf(RealtimeRegisterEnvironment environment) => environment switch
    {
        RealtimeRegisterEnvironment.Production => ProductionHost,
        RealtimeRegisterEnvironment.Ote => OteHost,
        _ => throw new ArgumentOutOfRangeException(nameof(environment), environment, "Not a Realtime Register environment.")
    };
}
