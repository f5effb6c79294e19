/*
 * Declares removing a facility, addressed either by Guid or by name, and listing the facilities
 * tied to an integer user id, with results returned through ErrorOr.
 */
using ErrorOr;
using System;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Facilities.Core.Models;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Facilities.Core;

public interface IFacilityService
{
    Task<ErrorOr<Success>> DeleteAsync(Guid facilityId);
    Task<ErrorOr<Success>> DeleteAsync(string name);
    Task<ErrorOr<IReadOnlyList<FulfillmentFacility>>> GetUserFacilitiesAsync(int userId);
}
