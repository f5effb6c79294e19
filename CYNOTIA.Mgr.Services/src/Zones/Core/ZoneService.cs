/*
 * Looks up a zone id by name within a facility, and deletes zones in batches only when every
 * requested id exists and none is still referenced. The name lookups validate their inputs first
 * and return the first failure; the facility-name overload resolves the facility id and then
 * delegates to the Guid overload. Batch deletion first gathers zones and referencing ids chunk by
 * chunk, then reports missing ids before in-use ids, and only then removes the loaded zones with
 * one SaveChanges call.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Zones.Core.Models;

namespace CYNOTIA.Mgr.Services.Zones.Core;

public partial class ZoneService(ManagerContext db) : ZoneServiceBase(db), IZoneService
{
    /// <summary>
    /// With 5000 distinct ids, Chunk yields chunks of 2000, 2000 and 1000, so each of the zone
    /// query and the reference check runs three times.
    /// </summary>
    private const int _deleteChunkSize = 2000;

    public async Task<ErrorOr<int>> GetIdAsync(
        string name,
        Guid facilityId)
    {
        if (ValidateName(name) is { } nameError)
        {
            return nameError;
        }

        if (ValidateFacilityId(facilityId) is { } facilityError)
        {
            return facilityError;
        }

        var id = await _db.Zones
            .AsNoTracking()
            .Where(z => z.Name == name && z.FacilityId == facilityId)
            .Select(z => z.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // FirstOrDefaultAsync yields 0 when no row matches, so 0 stands for not found here; a zone
        // stored with id 0 would also be reported as NotFound.
        return id != 0
            ? id
            : ZoneErrors.NotFound;
    }

    public async Task<ErrorOr<int>> GetIdAsync(
        string name,
        string facilityName)
    {
        if (ValidateName(name) is { } nameError)
        {
            return nameError;
        }

        if (ValidateFacilityName(facilityName) is { } facilityNameError)
        {
            return facilityNameError;
        }

        // Facility resolution errors are returned unchanged, so an unknown facility surfaces as
        // that error rather than as a zone NotFound.
        var facilityResult = await ResolveFacilityIdAsync(facilityName).ConfigureAwait(false);
        if (facilityResult.IsError)
        {
            return facilityResult.Errors;
        }

        return await GetIdAsync(name, facilityResult.Value).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> DeleteAsync(
        int id)
    {
        // The single id is wrapped in a one-element collection, so it gets the same checks and
        // errors as a batch, with position 0.
        return await DeleteAsync([id]).ConfigureAwait(false);
    }

    /// <summary>
    /// Nothing is deleted unless every id exists and no zone is referenced: missing ids come back
    /// as one NotFound per input position, referenced zones as a single InUse error. Ids are read
    /// in chunks of _deleteChunkSize so each query stays within the server's parameter limit.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(
        IReadOnlyList<int> zoneIds)
    {
        // An empty batch is an error rather than a successful no-op.
        if (zoneIds.Count == 0)
        {
            return ZoneErrors.EmptyBatch;
        }

        var zones = new List<Zone>();
        var inUseZoneIds = new List<int>();

        // Distinct keeps duplicate ids out of the queries, and chunks built from distinct ids
        // never overlap.
        foreach (int[] chunk in zoneIds.Distinct().Chunk(_deleteChunkSize))
        {
            // These zones are loaded with tracking because the same instances are handed to
            // RemoveRange below.
            zones.AddRange(await _db.Zones
                .Where(z => chunk.Contains(z.Id))
                .ToListAsync()
                .ConfigureAwait(false));

            inUseZoneIds.AddRange(await GetInUseZoneIdsAsync(chunk).ConfigureAwait(false));
        }

        var foundIds = zones.Select(z => z.Id).ToHashSet();
        var errors = new List<Error>();
        // The check walks the original list, not the distinct one, so duplicates are reported at
        // each position: for input [5, 9, 5] with 5 missing, errors are NotFoundById(5, 0) and
        // NotFoundById(5, 2).
        for (var i = 0; i < zoneIds.Count; i++)
        {
            if (!foundIds.Contains(zoneIds[i]))
            {
                errors.Add(ZoneErrors.NotFoundById(zoneIds[i], i));
            }
        }

        // Missing ids take precedence; the in-use error is returned only when every id was found.
        if (errors.Count > 0)
        {
            return errors;
        }

        if (inUseZoneIds.Count > 0)
        {
            // The ids hold no duplicates, because each chunk's set is distinct and chunks don't
            // overlap; sorting them keeps the error's order stable.
            return ZoneErrors.InUse(inUseZoneIds.Order());
        }

        _db.Zones.RemoveRange(zones);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Collects, once each, the ids referenced by locations, item masters, user assignments,
    /// batches, queue records or order headers.
    /// </summary>
    private async Task<List<int>> GetInUseZoneIdsAsync(IReadOnlyList<int> ids)
    {
        var inUseZoneIds = new HashSet<int>();

        var locationRows = await _db.Locations
            .AsNoTracking()
            .Where(l => (l.ZoneId != null && ids.Contains(l.ZoneId.Value))
                     || (l.PutawayZoneId != null && ids.Contains(l.PutawayZoneId.Value)))
            .Select(l => new { l.ZoneId, l.PutawayZoneId })
            .ToListAsync()
            .ConfigureAwait(false);

        // A row matches if either column is in ids, so each column is checked again: a location
        // with ZoneId 3 in ids and PutawayZoneId 8 outside adds only 3.
        foreach (var row in locationRows)
        {
            if (row.ZoneId.HasValue && ids.Contains(row.ZoneId.Value))
            {
                inUseZoneIds.Add(row.ZoneId.Value);
            }
            if (row.PutawayZoneId.HasValue && ids.Contains(row.PutawayZoneId.Value))
            {
                inUseZoneIds.Add(row.PutawayZoneId.Value);
            }
        }

        var itemMasterRows = await _db.ItemMasters
            .AsNoTracking()
            .Where(i => (i.PutawayZoneId != null && ids.Contains(i.PutawayZoneId.Value))
                     || (i.ReplenishmentZoneId != null && ids.Contains(i.ReplenishmentZoneId.Value)))
            .Select(i => new { i.PutawayZoneId, i.ReplenishmentZoneId })
            .ToListAsync()
            .ConfigureAwait(false);

        foreach (var row in itemMasterRows)
        {
            if (row.PutawayZoneId.HasValue && ids.Contains(row.PutawayZoneId.Value))
            {
                inUseZoneIds.Add(row.PutawayZoneId.Value);
            }
            if (row.ReplenishmentZoneId.HasValue && ids.Contains(row.ReplenishmentZoneId.Value))
            {
                inUseZoneIds.Add(row.ReplenishmentZoneId.Value);
            }
        }

        var zonesWithUsers = await _db.UserZones
            .AsNoTracking()
            .Where(uz => ids.Contains(uz.ZoneId))
            .Select(uz => uz.ZoneId)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        // The set merges ids found in several tables, so a zone used by both a user and a batch is
        // listed once.
        inUseZoneIds.UnionWith(zonesWithUsers);

        var zonesWithBatches = await _db.Batches
            .AsNoTracking()
            .Where(b => b.ZoneId != null && ids.Contains(b.ZoneId.Value))
            .Select(b => b.ZoneId!.Value)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        inUseZoneIds.UnionWith(zonesWithBatches);

        var zonesWithQueues = await _db.QueueRecords
            .AsNoTracking()
            .Where(q => q.ZoneId != null && ids.Contains(q.ZoneId.Value))
            .Select(q => q.ZoneId!.Value)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        inUseZoneIds.UnionWith(zonesWithQueues);

        var zonesWithOrders = await _db.OrderHeaders
            .AsNoTracking()
            .Where(oh => oh.ZoneId != null && ids.Contains(oh.ZoneId.Value))
            .Select(oh => oh.ZoneId!.Value)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        inUseZoneIds.UnionWith(zonesWithOrders);

        return inUseZoneIds.ToList();
    }
}
