/*
 * Replaces or partially patches an existing facility. Full updates find the facility by name
 * through GetIdAsync, or take an id directly. ProcessUpdateAsync then validates its inputs and
 * checks that the name is free only when it changes. It overwrites every field, stamps the audit
 * fields and saves. PatchAsync finds the facility by name, checks for a rename conflict only when
 * Name is among the provided fields, and hands the copying to PatchApplier. It saves only when
 * that step reports a change.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Facilities.Core;
using CYNOTIA.Mgr.Services.Facilities.Core.Models;
using CYNOTIA.Mgr.Services.Facilities.Update.Models;

namespace CYNOTIA.Mgr.Services.Facilities.Update;

/// <summary>
/// Default implementation of IFacilityUpdateService.
/// </summary>
public class FacilityUpdateService : FacilityServiceBase, IFacilityUpdateService
{
	public FacilityUpdateService(ManagerContext db)
		: base(db)
	{
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Success>> UpdateAsync(string facilityName, UpdateFacilityWithNames data, string updatedBy)
	{
		var facilityIdResult = await GetIdAsync(facilityName).ConfigureAwait(false);

		if (facilityIdResult.IsError)
		{
			return facilityIdResult.Errors;
		}

		return await ProcessUpdateAsync(facilityIdResult.Value, data, updatedBy).ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Success>> UpdateAsync(Guid facilityId, UpdateFacilityWithIds data, string updatedBy)
	{
		return await ProcessUpdateAsync(facilityId, data, updatedBy).ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Success>> PatchAsync(string facilityName, PatchFacility data, HashSet<string> providedFields)
	{
		// An empty field set is rejected before any database query runs.
		if (providedFields.Count == 0)
		{
			return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
		}

		var facility = await _db.Facilities
			.FirstOrDefaultAsync(f => f.Name == facilityName)
			.ConfigureAwait(false);

		if (facility == null)
		{
			return Error.NotFound("General.NotFound", "Could not find facility.");
		}

		// Entries in providedFields are matched against property names such as "Name". The
		// uniqueness query runs only when the name was supplied and differs from the stored one,
		// so "renaming" a facility to its own name never conflicts with itself.
		if (providedFields.Contains(nameof(data.Name)) && facility.Name != data.Name)
		{
			if (await _db.Facilities.AnyAsync(f => f.Name == data.Name).ConfigureAwait(false))
			{
				return Error.Conflict("General.Conflict", $"A facility already exists with the name '{data.Name}'.");
			}
		}

		// PatchApplier copies the provided fields onto the tracked entity and returns either
		// errors or a flag, which the code below treats as whether anything changed.
		var patchApplyResult = PatchApplier.Apply(data, facility, providedFields);

		if (patchApplyResult.IsError)
		{
			return patchApplyResult.Errors;
		}

		// When the flag is false nothing is saved, yet the method still returns Success.
		if (patchApplyResult.Value)
		{
			await _db.SaveChangesAsync().ConfigureAwait(false);
		}

		return Result.Success;
	}

	private async Task<ErrorOr<Success>> ProcessUpdateAsync(Guid facilityId, AddOrUpdateFacilityBase data, string updatedBy)
	{
		// Validation happens before the facility is loaded, so a blank updatedBy or name fails
		// even for an id that doesn't exist.
		if (string.IsNullOrWhiteSpace(updatedBy))
		{
			return Error.Validation("General.Validation", "Updated by can't be blank.");
		}

		if (string.IsNullOrWhiteSpace(data.Name))
		{
			return Error.Validation("General.Validation", "Facility name can't be blank.");
		}

		var facility = await _db.Facilities
			.FirstOrDefaultAsync(f => f.Id == facilityId)
			.ConfigureAwait(false);

		if (facility == null)
		{
			return Error.NotFound("General.NotFound", "Could not find facility.");
		}

		// The left side skips the query when the name is unchanged. For example, "North" to
		// "North" never checks for a conflict, while "North" to "South" fails if another facility
		// named "South" exists.
		if (facility.Name != data.Name && await _db.Facilities.AnyAsync(f => f.Name == data.Name).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", $"A facility already exists with the name '{data.Name}'.");
		}

		facility.Name = data.Name;
		facility.Description = data.Description;
		facility.Type = data.Type;
		// A blank time zone falls back to "Etc/UTC", the same rule used on create.
		facility.TimeZoneId = string.IsNullOrWhiteSpace(data.TimeZoneId) ? "Etc/UTC" : data.TimeZoneId;
		facility.AddressLine1 = data.AddressLine1;
		facility.AddressLine2 = data.AddressLine2;
		facility.AddressLine3 = data.AddressLine3;
		facility.City = data.City;
		facility.StateOrRegion = data.StateOrRegion;
		facility.PostalCode = data.PostalCode;
		facility.CountryCode = data.CountryCode;
		facility.Phone = data.Phone;
		facility.Email = data.Email;
		facility.IsActive = data.IsActive;
		facility.FulfillmentCapable = data.FulfillmentCapable;
		facility.CanBeHub = data.CanBeHub;
		facility.CanBeTransferSource = data.CanBeTransferSource;
		facility.UpdatedBy = updatedBy;
		// The timestamp uses UTC, independent of the facility's own TimeZoneId.
		facility.UpdatedDateTime = DateTime.UtcNow;

		// The entity is tracked, so this save writes the property changes made above.
		await _db.SaveChangesAsync().ConfigureAwait(false);

		return Result.Success;
	}
}
