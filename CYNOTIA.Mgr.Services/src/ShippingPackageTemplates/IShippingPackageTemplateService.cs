/*
 * Shipping package templates can be created, updated and deleted; create returns the new
 * template's Guid, and update and delete take that Guid.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates;

public interface IShippingPackageTemplateService
{
    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateShippingPackageTemplate data);
    Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateShippingPackageTemplate data);
    Task<ErrorOr<Success>> DeleteAsync(Guid id);
}
