/*
 * Zone creation contract taking references as ids or as names, either singly returning one int or
 * as lists returning a read-only list of ints.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.Zones.Create.Models;

namespace CYNOTIA.Mgr.Services.Zones.Create;

public interface IZoneCreateService
{
    Task<ErrorOr<int>> CreateAsync(CreateZoneWithIds data);
    Task<ErrorOr<int>> CreateAsync(CreateZoneWithNames data);
    
    Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateZoneWithIds> data);
    Task<ErrorOr<IReadOnlyList<int>>> CreateAsync(IReadOnlyList<CreateZoneWithNames> data);
}
