/*
 * Zone category contract keyed by Guid: lookup by id or by name, create returning a Guid, and
 * update and delete, with an updatedBy name passed on create and update.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZoneCategories.Models;

namespace CYNOTIA.Mgr.Services.ZoneCategories;

public interface IZoneCategoryService
{
    Task<ErrorOr<ZoneCategory>> GetZoneCategoryAsync(Guid id);
    Task<ErrorOr<ZoneCategory>> GetZoneCategoryAsync(string name);
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateZoneCategory data, string updatedBy);
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateZoneCategory data, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(Guid id);
}
