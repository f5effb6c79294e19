/*
 * Full update or patch of one shipping package by Guid; only the full update takes updatedBy.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ShippingPackages.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackages;

public interface IShippingPackageUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(Guid packageId, UpdateShippingPackage data, string? updatedBy);
    Task<ErrorOr<Success>> PatchAsync(Guid packageId, PatchShippingPackage data, HashSet<string> providedFields);
}
