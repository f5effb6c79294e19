using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Services.Facilities.Core;

/// <summary>
/// Base class for facility services.
/// </summary>
public abstract class FacilityServiceBase
{
	protected readonly ManagerContext _db;

	protected FacilityServiceBase(ManagerContext db)
	{
		_db = db;
	}

	/// <summary>
	/// Gets the facility ID based on the provided facility name.
	/// </summary>
	/// <param name="name">The facility name.</param>
	/// <returns>The GUID if found; otherwise, an error result.</returns>
	protected async Task<ErrorOr<Guid>> GetIdAsync(string name)
	{
		// Blank names are rejected before querying so they surface as validation errors rather
		// than not-found.
		if (string.IsNullOrWhiteSpace(name))
		{
			return Error.Validation("General.Validation", "Facility name can't be blank.");
		}

		var facilityId = await _db.Facilities
			.AsNoTracking()
			.Where(f => f.Name == name)
			.Select(f => f.Id)
			.FirstOrDefaultAsync()
			.ConfigureAwait(false);

		// FirstOrDefaultAsync on a Guid projection yields Guid.Empty when no row matches, so that
		// value is read as not found.
		if (facilityId == Guid.Empty)
		{
			return Error.NotFound("General.NotFound", "Could not find facility.");
		}

		return facilityId;
	}
}
