using System.Linq;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;

//The two readings of one record. Realtime Register spells a type as its word
//and a priority as its own field. Only A, AAAA, CNAME, MX, TXT, NS, SRV and
//CAA are mapped.
internal static class RealtimeRegisterDnsRecords
{
    private const int MaxPriority = 65535;

    private static readonly IReadOnlyDictionary<RegistrarDnsRecordType, string> Words =
        new Dictionary<RegistrarDnsRecordType, string>
        {
            [RegistrarDnsRecordType.A] = "A",
            [RegistrarDnsRecordType.Aaaa] = "AAAA",
            [RegistrarDnsRecordType.Cname] = "CNAME",
            [RegistrarDnsRecordType.Mx] = "MX",
            [RegistrarDnsRecordType.Txt] = "TXT",
            [RegistrarDnsRecordType.Ns] = "NS",
            [RegistrarDnsRecordType.Srv] = "SRV",
            [RegistrarDnsRecordType.Caa] = "CAA",
        };

    /// <summary>
    ///     Whether the record can be applied: a mapped type, a valid host, a
    ///     non-blank value without control characters, a TTL from zero, and a
    ///     priority from 0 to 65535 for the MX and the SRV.
    /// </summary>
    public static bool IsAcceptable(RegistrarDnsRecord record)
    {
        // A TTL of zero is accepted and means no TTL, since ToZone sends zero as none.
        if (!Words.ContainsKey(record.Type) ||
            !RealtimeRegisterHostName.IsRecordName(record.Host) ||
            string.IsNullOrWhiteSpace(record.Value) ||
            record.Value.Any(char.IsControl) ||
            record.Ttl < 0)
        {
            return false;
        }

        // A priority is required only for MX and SRV; for other types any priority, or none,
        // passes.
        return HasPriority(record.Type)
            ? record.Priority is { } priority and >= 0 and <= MaxPriority
            : true;
    }

    /// <summary>
    ///     Whether the record's type and host are ones the registry can hold,
    ///     whatever its value and priority.
    /// </summary>
    public static bool CanBeFound(RegistrarDnsRecord record) =>
        Words.ContainsKey(record.Type) &&
        RealtimeRegisterHostName.IsRecordName(record.Host);

    public static RegistrarDnsRecord? ToRegistrar(RealtimeRegisterZoneRecord record,
        RealtimeRegisterDomainName domain)
    {
        // A name outside the domain gives null, and the whole record is left out.
        var host = RelativeName(record.Name, domain);

        // A missing TTL reads as 0, and a priority on any type but MX and SRV is dropped.
        return TypeOf(record.Type) is { } type && host is not null
            ? new RegistrarDnsRecord(
                null,
                type,
                host,
                record.Content,
                record.Ttl ?? 0,
                HasPriority(type) ? record.Prio : null)
            : null;
    }

    private static RegistrarDnsRecordType? TypeOf(string word)
    {
        foreach (var pair in Words)
        {
            // The match is ordinal, so a lowercase word such as "mx" maps to no type.
            if (string.Equals(pair.Value, word, StringComparison.Ordinal))
            {
                return pair.Key;
            }
        }

        return null;
    }

    /// <summary>The zone record Realtime Register holds for the caller's record.</summary>
    public static RealtimeRegisterZoneRecord ToZone(RegistrarDnsRecord record, RealtimeRegisterDomainName domain) =>
        new(
            record.Host == RealtimeRegisterHostName.Apex
                ? domain.Name
                : record.Host.ToLowerInvariant() + "." + domain.Name,
            Words[record.Type],
            record.Value.Trim(),
            record.Ttl is 0 ? null : record.Ttl,
            HasPriority(record.Type) ? record.Priority : null);

    /// <summary>
    ///     Whether two records are the same — the same type, host and value,
    ///     and the same priority for the types that have one.
    /// </summary>
    public static bool Same(RegistrarDnsRecord first, RegistrarDnsRecord second)
    {
        // Hosts match regardless of case, since ToZone and RelativeName lowercase them. TTL is
        // never compared here.
        if (first.Type != second.Type ||
            !string.Equals(first.Host, second.Host, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (HasPriority(first.Type) && first.Priority != second.Priority)
        {
            return false;
        }

        //A TXT value is compared exactly; every other type ignores the case of
        //the value and a trailing dot.
        return first.Type == RegistrarDnsRecordType.Txt
            ? string.Equals(first.Value.Trim(), second.Value.Trim(), StringComparison.Ordinal)
            : string.Equals(Plain(first.Value), Plain(second.Value), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Whether a held record is the one a caller already has.</summary>
    public static bool Satisfies(RegistrarDnsRecord held, RegistrarDnsRecord wanted) =>
        Same(held, wanted) && (wanted.Ttl == 0 || held.Ttl == wanted.Ttl);

    /// <summary>The zone as the caller reads it, leaving out records that cannot be mapped.</summary>
    public static IReadOnlyList<RegistrarDnsRecord> Visible(IReadOnlyList<RealtimeRegisterZoneRecord> zone,
        RealtimeRegisterDomainName domain) =>
        zone.Select(record => ToRegistrar(record, domain)).OfType<RegistrarDnsRecord>().ToList();

    /// <summary>
    /// TTL is ignored. HoldsContent also requires an equal TTL unless the wanted TTL is 0.
    /// </summary>
    public static bool Holds(IReadOnlyList<RealtimeRegisterZoneRecord> zone, RealtimeRegisterDomainName domain,
        RegistrarDnsRecord record) =>
        Visible(zone, domain).Any(held => Same(held, record));

    public static bool HoldsContent(IReadOnlyList<RealtimeRegisterZoneRecord> zone, RealtimeRegisterDomainName domain,
        RegistrarDnsRecord wanted) =>
        Visible(zone, domain).Any(held => Satisfies(held, wanted));

    /// <summary>
    /// Appends even when an equal record is already in the zone.
    /// </summary>
    public static IReadOnlyList<RealtimeRegisterZoneRecord> Added(IReadOnlyList<RealtimeRegisterZoneRecord> zone,
        RealtimeRegisterDomainName domain, RegistrarDnsRecord record) =>
        [..zone, ToZone(record, domain)];

    /// <summary>
    /// Drops every record that is Same as the given one, not just the first. Records that cannot be
    /// mapped are always kept.
    /// </summary>
    public static IReadOnlyList<RealtimeRegisterZoneRecord> Without(IReadOnlyList<RealtimeRegisterZoneRecord> zone,
        RealtimeRegisterDomainName domain, RegistrarDnsRecord record) =>
        zone.Where(held =>
        {
            var visible = ToRegistrar(held, domain);
            return visible is null || !Same(visible, record);
        }).ToList();

    //The current record is swapped for the updated one once; when another
    //record already satisfies the update, the current one is only dropped.
    public static IReadOnlyList<RealtimeRegisterZoneRecord> Replaced(IReadOnlyList<RealtimeRegisterZoneRecord> zone,
        RealtimeRegisterDomainName domain, RegistrarDnsRecord current, RegistrarDnsRecord updated)
    {
        // Another record, not a copy of the current one, already meets the update, so writing the
        // update as well would duplicate it.
        var alreadyHeld = zone.Any(held =>
        {
            var visible = ToRegistrar(held, domain);
            return visible is not null && !Same(visible, current) && Satisfies(visible, updated);
        });

        var replaced = new List<RealtimeRegisterZoneRecord>();

        foreach (var held in zone)
        {
            var visible = ToRegistrar(held, domain);

            if (visible is null || !Same(visible, current))
            {
                replaced.Add(held);
            }
            else if (!alreadyHeld)
            {
                // Only the first copy of the current record is swapped. The flag is now set, so
                // later copies are dropped. When no record is Same as the current one, the update
                // is never added.
                replaced.Add(ToZone(updated, domain));
                alreadyHeld = true;
            }
        }

        return replaced;
    }

    private static bool HasPriority(RegistrarDnsRecordType type) =>
        type is RegistrarDnsRecordType.Mx or RegistrarDnsRecordType.Srv;

    //Relative to the domain: `@` for the apex, null for a name outside it.
    private static string? RelativeName(string name, RealtimeRegisterDomainName domain)
    {
        var normalised = name.Trim().TrimEnd('.').ToLowerInvariant();

        if (normalised == domain.Name)
        {
            return RealtimeRegisterHostName.Apex;
        }

        var suffix = "." + domain.Name;

        // The leading dot keeps "badexample.com" from counting as a name under "example.com".
        return normalised.EndsWith(suffix, StringComparison.Ordinal)
            ? normalised[..^suffix.Length]
            : null;
    }

    /// <summary>
    /// "mail.example.com." and "mail.example.com" compare equal.
    /// </summary>
    private static string Plain(string value) =>
        value.Trim().TrimEnd('.');
}
