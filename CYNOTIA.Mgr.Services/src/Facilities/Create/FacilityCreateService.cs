/*
 * Creates a facility from either request shape. Both overloads pass into ProcessCreateAsync, which
 * checks createdBy, then the name, then that no facility already has that exact name, returning
 * the first error found. On success the entity is added and saved, and its id is returned.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Facilities.Core;
using CYNOTIA.Mgr.Services.Facilities.Core.Models;
using CYNOTIA.Mgr.Services.Facilities.Create.Models;

namespace CYNOTIA.Mgr.Services.Facilities.Create;

/// <summary>
/// Default implementation of IFacilityCreateService.
/// </summary>
public class FacilityCreateService : FacilityServiceBase, IFacilityCreateService
{
	public FacilityCreateService(ManagerContext db)
		: base(db)
	{
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Guid>> CreateAsync(CreateFacilityWithIds data, string createdBy)
	{
		return await ProcessCreateAsync(data, createdBy).ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task<ErrorOr<Guid>> CreateAsync(CreateFacilityWithNames data, string createdBy)
	{
		return await ProcessCreateAsync(data, createdBy).ConfigureAwait(false);
	}

	private async Task<ErrorOr<Guid>> ProcessCreateAsync(AddOrUpdateFacilityBase data, string createdBy)
	{
		if (string.IsNullOrWhiteSpace(createdBy))
		{
			return Error.Validation("General.Validation", "Created by can't be blank.");
		}

		if (string.IsNullOrWhiteSpace(data.Name))
		{
			return Error.Validation("General.Validation", "Facility name can't be blank.");
		}

		// This check runs as its own query before the insert, so it compares against the rows
		// saved at that moment.
		if (await _db.Facilities.AnyAsync(f => f.Name == data.Name).ConfigureAwait(false))
		{
			return Error.Conflict("General.Conflict", $"A facility already exists with the name '{data.Name}'.");
		}

		// Every request field is copied unchanged, except TimeZoneId, where a blank value becomes
		// "Etc/UTC". createdBy is written to UpdatedBy, the only audit field this method sets.
		var facility = new Facility
		{
			Name = data.Name,
			Description = data.Description,
			Type = data.Type,
			TimeZoneId = string.IsNullOrWhiteSpace(data.TimeZoneId) ? "Etc/UTC" : data.TimeZoneId,
			AddressLine1 = data.AddressLine1,
			AddressLine2 = data.AddressLine2,
			AddressLine3 = data.AddressLine3,
			City = data.City,
			StateOrRegion = data.StateOrRegion,
			PostalCode = data.PostalCode,
			CountryCode = data.CountryCode,
			Phone = data.Phone,
			Email = data.Email,
			IsActive = data.IsActive,
			FulfillmentCapable = data.FulfillmentCapable,
			CanBeHub = data.CanBeHub,
			CanBeTransferSource = data.CanBeTransferSource,
			UpdatedBy = createdBy,
		};
 
		_db.Facilities.Add(facility);
 
		await _db.SaveChangesAsync().ConfigureAwait(false);

		// The id is read after the save, so it includes any key value assigned during saving.
		return facility.Id;
	}
}
