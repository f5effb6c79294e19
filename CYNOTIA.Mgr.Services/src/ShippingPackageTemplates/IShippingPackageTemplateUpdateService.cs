/*
 * Patches a template located by name; providedFields names the patch members the caller supplied.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates;

public interface IShippingPackageTemplateUpdateService
{
    Task<ErrorOr<Success>> PatchAsync(string templateName, PatchShippingPackageTemplate data, HashSet<string> providedFields);
}
