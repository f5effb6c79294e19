/*
 * Declares location creation from either id-based or name-based input, each returning the new
 * location id.
 */
using ErrorOr;

using CYNOTIA.Mgr.Services.Locations.Create.Models;

namespace CYNOTIA.Mgr.Services.Locations.Create;

public interface ILocationCreateService
{
    Task<ErrorOr<int>> CreateAsync(CreateLocationWithIds data);
    Task<ErrorOr<int>> CreateAsync(CreateLocationWithNames data);

}
