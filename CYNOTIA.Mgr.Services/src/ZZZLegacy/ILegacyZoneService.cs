/*
 * Obsolete zone contract for create, update and delete; create yields an ErrorOr int and the
 * others yield ErrorOr Success.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

using CYNOTIA.Mgr.Dom.Entities;

[Obsolete("This is used for old order management only.")]
public interface ILegacyZoneService
{
    Task<ErrorOr<int>> CreateAsync(Zone zone);
    Task<ErrorOr<Success>> UpdateAsync(Zone zone);
    Task<ErrorOr<Success>> DeleteAsync(int zoneId);
}
