/*
 * Creates, updates and deletes Zone rows through the injected ManagerContext, returning ErrorOr
 * errors instead of throwing for expected failures. Create and update both reject a null zone or a
 * blank name, and refuse a Name and Type pair that another zone already has. Delete first clears
 * every location, order header and item master reference to the zone, then removes it.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// This is used for old order management only.
/// </summary>
[Obsolete("This is used for old order management only.")]
public class LegacyZoneService(ManagerContext db) : ILegacyZoneService
{
	public async Task<ErrorOr<int>> CreateAsync(Zone zone)
	{
		if (zone == null)
		{
			return Error.Validation("General.Validation", "Zone data cannot be null.");
		}

		if (string.IsNullOrWhiteSpace(zone.Name))
		{
			return Error.Validation("General.Validation", "Zone name can't be blank.");
		}

		// Uniqueness covers name and type together, so a second zone named Bulk is accepted when
		// its Type differs from the first one's.
		bool zoneExists = await db.Zones.AnyAsync(z => z.Name == zone.Name && z.Type == zone.Type).ConfigureAwait(false);

		if (zoneExists)
		{
			return Error.Conflict("General.Conflict", "The same type of zone already exists with the same name.");
		}

		db.Zones.Add(zone);
		await db.SaveChangesAsync().ConfigureAwait(false);

		return zone.Id;
	}

	public async Task<ErrorOr<Success>> UpdateAsync(Zone zone)
	{
		if (zone == null)
		{
			return Error.Validation("General.Validation", "Zone data cannot be null.");
		}

		if (string.IsNullOrWhiteSpace(zone.Name))
		{
			return Error.Validation("General.Validation", "Zone name can't be blank.");
		}

		// Get original:
		Zone? originalZone = await db.Zones.FirstOrDefaultAsync(z => z.Id == zone.Id).ConfigureAwait(false);

		if (originalZone == null)
		{
			return Error.NotFound("General.NotFound", "Could not find zone.");
		}

		// The zone's own row is excluded, so saving a zone with an unchanged name and type is not
		// a conflict.
		bool zoneExists = await db.Zones.AnyAsync(z => z.Name == zone.Name && z.Type == zone.Type && z.Id != zone.Id).ConfigureAwait(false);

		if (zoneExists)
		{
			return Error.Conflict("General.Conflict", "The same type of zone already exists with the same name.");
		}

		// Only these five fields are copied onto the tracked entity; other values on the passed
		// zone are ignored.
		originalZone.Name = zone.Name;
		originalZone.Sequence = zone.Sequence;
		originalZone.Type = zone.Type;
		originalZone.FullOrderZone = zone.FullOrderZone;
		originalZone.EnableReplenishment = zone.EnableReplenishment;

		await db.SaveChangesAsync().ConfigureAwait(false);

		return Result.Success;
	}

	public async Task<ErrorOr<Success>> DeleteAsync(int zoneId)
	{
		Zone? zone = await db.Zones.FirstOrDefaultAsync(z => z.Id == zoneId).ConfigureAwait(false);

		if (zone == null)
		{
			return Error.NotFound("General.NotFound", "Could not find zone.");
		}

		// Update related Locations
		await db.Locations
			.Where(loc => loc.ZoneId == zoneId)
			.ExecuteUpdateAsync(x => x.SetProperty(loc => loc.ZoneId, (int?)null))
			.ConfigureAwait(false);

		// Each ExecuteUpdateAsync sends its UPDATE to the database at once, bypassing the change
		// tracker, so these nulls are written before and apart from the zone removal.
		await db.Locations
			.Where(loc => loc.PutawayZoneId == zoneId)
			.ExecuteUpdateAsync(x => x.SetProperty(loc => loc.PutawayZoneId, (int?)null))
			.ConfigureAwait(false);

		// Update related OrderHeaders
		await db.OrderHeaders
			.Where(oh => oh.ZoneId == zoneId)
			.ExecuteUpdateAsync(x => x.SetProperty(oh => oh.ZoneId, (int?)null))
			.ConfigureAwait(false);

		// Update related ItemMasters
		await db.ItemMasters
			.Where(im => im.PutawayZoneId == zoneId)
			.ExecuteUpdateAsync(x => x.SetProperty(im => im.PutawayZoneId, (int?)null))
			.ConfigureAwait(false);

		await db.ItemMasters
			.Where(im => im.ReplenishmentZoneId == zoneId)
			.ExecuteUpdateAsync(x => x.SetProperty(im => im.ReplenishmentZoneId, (int?)null))
			.ConfigureAwait(false);

		// Delete the zone itself
		db.Zones.Remove(zone);
		// Saved only after every reference is nulled, so no location, order header or item master
		// still points at the deleted zone.
		await db.SaveChangesAsync().ConfigureAwait(false);

		return Result.Success;
	}
}
