using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
	/// <summary>
	/// Builds putaway suggestions for one item from its stocked, home, preferred and dedicated
	/// locations, with zone, quantity, lots and oldest stock date for each.
	/// </summary>
	public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetSuggestedFromLocationsForItemId(LegacyGetSuggestedPutawayLocations data)
	{
		// pull the app settings
		var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
		// Every failure returns an error result instead of throwing, so callers must check for
		// errors before reading the list.
		if (settings == null)
			return Error.NotFound("General.NotFound", "Could not resolve app settings.");



		// get the requesting user
		var user = await _userService.GetUserByIdAsync(data.UserId).ConfigureAwait(false);
		if (user == null)
			return Error.NotFound("General.NotFound", "Could not find user.");
		// The group's replen put settings are read later, so a user without a group is rejected
		// here.
		if (user.UserGroup == null)
			return Error.Conflict("General.Conflict", "User not assigned to a user group.");



		// check the items current home location
		var item =  await _db.ItemMasters
			.AsNoTracking()
			.Include(im => im.HomeLocation)
				.ThenInclude(l => l.Zone)
			.Include(im => im.DedicatedLocations)
				.ThenInclude(l => l!.Zone)
			.AsSplitQuery()
			.FirstOrDefaultAsync(i => i.Id == data.ItemId)
			;

		// The stocked-location query below only considers locations of the default type, while
		// home, preferred and dedicated locations are added whatever their type.
		if (item == null)
			return Error.NotFound("General.NotFound", "Item not found");



		// make sure we have the unknown location setup in the app settings
		var unknownLocationId = await _locationService.GetUnknownLocationIdAsync();




		// this is the end return list
		var retn = new List<LegacyReplenPutawaySuggestedLocation>();



		// pull the locations where this item exists (based solely on inventory)
		var lInvLocIds = await _db.Inventories
			.AsNoTracking()
			.Where(i => i.ItemMasterId == item.Id && i.Location.LocType == default(LocationType))
			.Select(i => i.LocationId)
			.Distinct()
			.ToListAsync();



		// add the home location id if we have it
		if (item.HomeLocationId != null)
			if (!lInvLocIds.Contains(item.HomeLocationId.Value))
				lInvLocIds.Add(item.HomeLocationId.Value);



		// add the preferred putaway location id if we have it
		if (item.PreferredPutawayLocationId != null)
			if (!lInvLocIds.Contains(item.PreferredPutawayLocationId.Value))
				lInvLocIds.Add(item.PreferredPutawayLocationId.Value);



		// add the dedicated location ids
		var dedicated = item.DedicatedLocations?.Select(l => l.Id).Distinct().ToList();
		// A null or empty dedicated collection adds nothing, and later dedicated checks are
		// skipped.
		if (dedicated is { Count: > 0 })
		{
			// Each id is added only once, so the location query gets a list with no repeats.
			foreach (var id in dedicated)
				if (!lInvLocIds.Contains(id))
					lInvLocIds.Add(id);
		}



		// query for locations
		var locations = _db.Locations
			.Include(l => l.Zone)
			.Include(l => l.Inventories)
			.Include(l => l.Inventories)
				.ThenInclude(i => i.Lot)
			.Where(l => lInvLocIds.Contains(l.Id) && l.Id != unknownLocationId);



		// handle replen put restrictions, if any
		IEnumerable<int> restrictedAreaIds = Array.Empty<int>();
		// When restricted, locations with no area are dropped, even the home or dedicated ones.
		if (user.UserGroup.ReplenPutSettings.RestrictReplenPutByArea)
		{
			// we need to get the user's area ids
			restrictedAreaIds = await _userService.GetUserAreaIdsAsync(user.Id).ConfigureAwait(false);

			// if the user's area ids is empty, we need to return a conflict problem
			if (restrictedAreaIds.Count() > 0)
			{
				// build the where query
				locations = locations.Where(q => q.AreaId != null && restrictedAreaIds.Contains((int)q.AreaId));
			}
			else
			{
				// A user with no areas gets an error here instead of an empty list.
				return Error.Conflict("General.Conflict", "Replen put is restricted by area and the user does not belong to any areas.");
			}
		}

		// In the loop, later checks overwrite earlier ones, so preferred (4) wins over dedicated
		// (1), which wins over home (0). Anything else gets 2. A location with no inventory gets
		// quantity 0, no lots and an empty date string.
		var locs = await locations.ToListAsync().ConfigureAwait(false);


		// gather and contextualize the data
		foreach (var loc in locs)
		{
			// get the suggested put away location type
			int? suggestedPutAwayLocationType = null;

			// check if its the home location
			if (item.HomeLocationId != null)
				if (loc.Id == item.HomeLocationId.Value)
					suggestedPutAwayLocationType = 0;

			// check if its a dedicated location
			if (dedicated is { Count: > 0 } && dedicated.Contains(loc.Id))
				suggestedPutAwayLocationType = 1;

			// check if its a preferred putaway location
			if (item!.PreferredPutawayLocationId != null)
				if (loc.Id == item.PreferredPutawayLocationId.Value)
					suggestedPutAwayLocationType = 4;

			// if its none of the above, then its still possible
			if (suggestedPutAwayLocationType == null)
				suggestedPutAwayLocationType = 2;



			// locations can have inventory directly attached to the location or
			// the location inventory is attached to the parent lot

			// get the child level created date
			var direct = loc.Inventories?.Select(i => (DateTime?)i.CreateDateTime).Min();



			// add to the collection
			retn.Add(new LegacyReplenPutawaySuggestedLocation
			{
				Id = loc.Id,
				Type = (int)suggestedPutAwayLocationType,
				LocType = (int)loc.LocType,
				Name = loc.Name,
				PickSeq = loc.PickSequence,
				Zone = loc.Zone?.Name ?? string.Empty,
				Qty = loc.Inventories?.Sum(i => i.Quantity) ?? 0, // direct qty
				CreatedDateTimeString = direct?.ToString("yyyy-MM-ddTHH:mm:ssZ") ?? string.Empty,
				Lots = loc.Inventories?.Where(i => i.Lot != null).Select(i => new LegacyReplenServiceLot
				{
					LotNumber = i.Lot!.LotNumber,
					ItemQty = i.Quantity,
				}).ToList() ?? []
			});

		}

		// Results are not sorted, and each lot line is one inventory row, so the same lot can
		// appear more than once.
		return retn;
	}
}
