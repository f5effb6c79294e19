/*
 * Declares facility creation from either an id-based or a name-based payload, each recording the
 * creator and returning the new facility's Guid or errors.
 */
using ErrorOr;
using System;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Facilities.Create.Models;

namespace CYNOTIA.Mgr.Services.Facilities.Create;

public interface IFacilityCreateService
{
    Task<ErrorOr<Guid>> CreateAsync(CreateFacilityWithIds data, string createdBy);

    Task<ErrorOr<Guid>> CreateAsync(CreateFacilityWithNames data, string createdBy);
}
