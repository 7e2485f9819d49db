/*
 * Reads and edits a domain's DNS zone at Realtime Register by loading the zone's full record list,
 * computing a new list in memory and writing that list back. Each change operation first checks
 * the incoming record, then loads the zone through the domain loader. If the desired state already
 * holds, it returns AlreadyDone and sends no write. Otherwise it sends the computed record set
 * through WriteAsync. Load and write failures are translated by RealtimeRegisterOutcomes, with a
 * fallback reason chosen for each operation.
 */
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Registrar;
using Hostpanel.Sdk.Plugins.Results;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain;
using Renrelia.Hostpanel.Plugins.RealtimeRegister.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.RealtimeRegister.Application;

internal sealed class RealtimeRegisterDnsOperations
{
    private readonly IRealtimeRegisterApi _api;

    private readonly RealtimeRegisterDomainLoader _loader;

    public RealtimeRegisterDnsOperations(IRealtimeRegisterApi api, RealtimeRegisterDomainLoader loader)
    {
        _api = api;
        _loader = loader;
    }

    public async Task<ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>> GetDnsRecordsAsync(RegistrarDomainContext context, CancellationToken ct)
    {
        RealtimeRegisterLoaded<IReadOnlyList<RealtimeRegisterZoneRecord>> zone = await _loader.LoadZoneAsync(context.Connection, context.Domain, ct);
        // Load failures use DnsZoneUnavailable as the fallback reason. On success the zone records
        // are converted relative to the zone name.
        return zone.Failure is { } failure
            ? RealtimeRegisterOutcomes.ValueFailure<IReadOnlyList<RegistrarDnsRecord>>(failure, RegistrarRefusalReason.DnsZoneUnavailable)
            : ValueResult<IReadOnlyList<RegistrarDnsRecord>, RegistrarRefusalReason>.Done(RealtimeRegisterDnsRecords.Visible(zone.Value, zone.Name));
    }

    public async Task<OperationResult<RegistrarRefusalReason>> AddDnsRecordAsync(RegistrarDnsRecordContext context, CancellationToken ct)
    {
        // Validation runs before the zone is loaded, so an unacceptable record is refused without
        // any API request.
        if (!RealtimeRegisterDnsRecords.IsAcceptable(context.Record))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidRegistrationData);
        }

        RealtimeRegisterLoaded<IReadOnlyList<RealtimeRegisterZoneRecord>> zone = await _loader.LoadZoneAsync(context.Connection, context.Domain, ct);
        if (zone.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidRegistrationData);
        }

        // If the zone already holds the record, the add is reported as AlreadyDone instead of
        // creating a duplicate.
        if (RealtimeRegisterDnsRecords.Holds(zone.Value, zone.Name, context.Record))
        {
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();
        }

        // The write takes a whole record list, so Added derives the full set from the loaded
        // records rather than sending only the new one.
        return await WriteAsync(zone, RealtimeRegisterDnsRecords.Added(zone.Value, zone.Name, context.Record), ct);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> UpdateDnsRecordAsync(RegistrarDnsRecordUpdateContext context, CancellationToken ct)
    {
        // The current record must be locatable and the updated one acceptable. If either check
        // fails, the request is refused before any load.
        if (!RealtimeRegisterDnsRecords.CanBeFound(context.Current) || !RealtimeRegisterDnsRecords.IsAcceptable(context.Updated))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidRegistrationData);
        }

        RealtimeRegisterLoaded<IReadOnlyList<RealtimeRegisterZoneRecord>> zone = await _loader.LoadZoneAsync(context.Connection, context.Domain, ct);
        if (zone.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidRegistrationData);
        }

        // The current record is looked up among the records returned by Visible, using Same for
        // the comparison.
        RegistrarDnsRecord? existing = RealtimeRegisterDnsRecords.Visible(zone.Value, zone.Name).FirstOrDefault(record => RealtimeRegisterDnsRecords.Same(record, context.Current));
        if (existing is null)
        {
            // If the current record is missing but the zone already holds the updated content, the
            // change is treated as applied. Otherwise the result is NotFound.
            return RealtimeRegisterDnsRecords.HoldsContent(zone.Value, zone.Name, context.Updated) ? OperationResult<RegistrarRefusalReason>.AlreadyDone() : OperationResult<RegistrarRefusalReason>.NotFound();
        }

        // If the matching record already satisfies the updated values, nothing is written.
        if (RealtimeRegisterDnsRecords.Satisfies(existing, context.Updated))
        {
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();
        }

        IReadOnlyList<RealtimeRegisterZoneRecord> records = RealtimeRegisterDnsRecords.Replaced(zone.Value, zone.Name, context.Current, context.Updated);
        return await WriteAsync(zone, records, ct);
    }

    public async Task<OperationResult<RegistrarRefusalReason>> DeleteDnsRecordAsync(RegistrarDnsRecordRemovalContext context, CancellationToken ct)
    {
        if (!RealtimeRegisterDnsRecords.CanBeFound(context.Record))
        {
            return OperationResult<RegistrarRefusalReason>.Refused(RegistrarRefusalReason.InvalidRegistrationData);
        }

        RealtimeRegisterLoaded<IReadOnlyList<RealtimeRegisterZoneRecord>> zone = await _loader.LoadZoneAsync(context.Connection, context.Domain, ct);
        if (zone.Failure is { } failure)
        {
            return RealtimeRegisterOutcomes.ActionFailure(failure, RegistrarRefusalReason.InvalidRegistrationData);
        }

        // Deleting a record the zone does not hold counts as AlreadyDone, so repeated deletes do
        // not fail.
        if (!RealtimeRegisterDnsRecords.Holds(zone.Value, zone.Name, context.Record))
        {
            return OperationResult<RegistrarRefusalReason>.AlreadyDone();
        }

        return await WriteAsync(zone, RealtimeRegisterDnsRecords.Without(zone.Value, zone.Name, context.Record), ct);
    }

    /// <summary>
    /// Writes through the connection and domain name stored in the loaded zone, so callers pass
    /// only a zone that loaded without failure.
    /// </summary>
    private async Task<OperationResult<RegistrarRefusalReason>> WriteAsync(RealtimeRegisterLoaded<IReadOnlyList<RealtimeRegisterZoneRecord>> zone, IReadOnlyList<RealtimeRegisterZoneRecord> records, CancellationToken ct)
    {
        RealtimeRegisterFailure? failure = (await _api.UpdateZoneRecordsAsync(zone.Connection, zone.Name, records, ct)).Failure;
        // Write failures use InvalidRegistrationData as the fallback reason, the same one used for
        // load failures on the change paths.
        return failure is not null ? RealtimeRegisterOutcomes.ActionFailure(failure.Value, RegistrarRefusalReason.InvalidRegistrationData) : OperationResult<RegistrarRefusalReason>.Done();
    }
}
