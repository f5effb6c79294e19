/*
 * Zone contract that resolves an int id from a zone name within a facility given by Guid or name,
 * and deletes one zone or many.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Zones.Core;

public interface IZoneService
{
    Task<ErrorOr<int>> GetIdAsync(string name, Guid facilityId);
    Task<ErrorOr<int>> GetIdAsync(string name, string facilityName);
    
    Task<ErrorOr<Success>> DeleteAsync(int id);
    Task<ErrorOr<Success>> DeleteAsync(IReadOnlyList<int> zoneIds);
}
