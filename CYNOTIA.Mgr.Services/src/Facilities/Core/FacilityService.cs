/*
 * Deletes a facility found by name or by id, and lists the facilities linked to a user. The
 * name-based delete first resolves the id through the base class's GetIdAsync and passes its
 * validation or not-found errors through unchanged. Both delete overloads then share
 * ProcessDeleteAsync, which refuses with a conflict while any location or zone still references
 * the facility.
 */
namespace CYNOTIA.Mgr.Services.Facilities.Core;

using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Facilities.Core.Models;

/// <summary>
/// Default implementation of IFacilityService.
/// </summary>
public class FacilityService : FacilityServiceBase, IFacilityService
{
	public FacilityService(ManagerContext db)
		: base(db)
	{
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Success>> DeleteAsync(string name)
	{
		var facilityIdResult = await GetIdAsync(name).ConfigureAwait(false);

		if (facilityIdResult.IsError)
		{
			return facilityIdResult.Errors;
		}

		return await ProcessDeleteAsync(facilityIdResult.Value).ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Success>> DeleteAsync(Guid facilityId)
	{
		return await ProcessDeleteAsync(facilityId).ConfigureAwait(false);
	}

	private async Task<ErrorOr<Success>> ProcessDeleteAsync(Guid facilityId)
	{
		// The entity is loaded with tracking so that Remove below can mark it for deletion.
		var facility = await _db.Facilities
			.FirstOrDefaultAsync(f => f.Id == facilityId)
			.ConfigureAwait(false);

		if (facility == null)
		{
			return Error.NotFound("General.NotFound", "Could not find facility.");
		}

		// Locations are checked before zones, so a facility that has both reports only the
		// location conflict.
		var hasLocations = await _db.Locations.AnyAsync(l => l.FacilityId == facilityId).ConfigureAwait(false);

		if (hasLocations)
		{
			return Error.Conflict("General.Conflict", "Cannot delete facility with assigned locations.");
		}

		var hasZones = await _db.Zones.AnyAsync(z => z.FacilityId == facilityId).ConfigureAwait(false);

		if (hasZones)
		{
			return Error.Conflict("General.Conflict", "Cannot delete facility with assigned zones.");
		}

		_db.Facilities.Remove(facility);

		// Remove only marks the entity; this save issues the delete, and any exception it throws
		// is not turned into an error result.
		await _db.SaveChangesAsync().ConfigureAwait(false);

		return Result.Success;
	}

	public async Task<ErrorOr<IReadOnlyList<FulfillmentFacility>>> GetUserFacilitiesAsync(int userId)
	{
		try
		{
			// Each link row for the user becomes one FulfillmentFacility, with a null description
			// turned into an empty string; a user with no rows gets an empty list, not an error.
			var items = await _db.UserFacilities
				.Where(uf => uf.UserId == userId)
				.Select(uf => new FulfillmentFacility
				{
					Id = uf.FacilityId,
					Name = uf.Facility.Name,
					Description = uf.Facility.Description ?? string.Empty,
				})
				.ToArrayAsync()
				.ConfigureAwait(false);

			return items;
		}
		catch (Exception error)
		{
			// Any exception from the query is reduced to a Failure error that carries only its
			// message.
			return Error.Failure("General.Failure", error.Message);
		}
	}

}
