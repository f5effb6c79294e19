/*
 * Declares full facility updates, keyed by Guid with id-based data or by name with name-based
 * data, plus a partial patch keyed by name.
 */
using ErrorOr;
using Mediator;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Facilities.Update.Models;

namespace CYNOTIA.Mgr.Services.Facilities.Update;

public interface IFacilityUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(Guid facilityId, UpdateFacilityWithIds data, string updatedBy);

    Task<ErrorOr<Success>> UpdateAsync(string facilityName, UpdateFacilityWithNames data, string updatedBy);

    /// <summary>
    /// Unlike the update overloads, the patch takes no updatedBy and receives the set of field
    /// names supplied alongside data.
    /// </summary>
    Task<ErrorOr<Success>> PatchAsync(string facilityName, PatchFacility data, HashSet<string> providedFields);
}
