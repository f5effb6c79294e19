/*
 * Declares item bundle maintenance calls that return ErrorOr. Creation yields the new bundle's int
 * id, and every other call yields Success or errors. Create and update share one
 * LegacyAddOrUpdateItemBundle input.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Item bundles are replaced by ItemBom. Use IItemBomService for new order management.")]
public interface ILegacyItemBundleService
{
    Task<ErrorOr<int>> CreateAsync(LegacyAddOrUpdateItemBundle data);
    Task<ErrorOr<Success>> UpdateAsync(LegacyAddOrUpdateItemBundle data);
    Task<ErrorOr<Success>> ImportAsync(LegacyImportItemBundle data);
    Task<ErrorOr<Success>> EnableAsync(int bundleId);
    Task<ErrorOr<Success>> DisableAsync(int bundleId);
    Task<ErrorOr<Success>> DeleteAsync(int bundleId);
}
