/*
 * Applies a partial update to one template, chosen by its current name, and uses the shared
 * PatchApplier to copy only the listed fields. The name lookup is an exact equality in the query.
 * The uniqueness check for a new name upper-cases both sides. The row is saved only when the patch
 * reports a change.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates;

/// <summary>
/// Patches a shipping package template found by its name. Only the fields named in providedFields
/// and allowed by ShippingPackageTemplatePatchConfiguration change.
/// </summary>
public class ShippingPackageTemplateUpdateService : IShippingPackageTemplateUpdateService
{
    private readonly ManagerContext _db;

    public ShippingPackageTemplateUpdateService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<Success>> PatchAsync(string templateName, PatchShippingPackageTemplate data, HashSet<string> providedFields)
    {
        // An empty field set is rejected before any query runs.
        if (providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
        }

        ShippingPackageTemplate? template = await _db.ShippingPackageTemplates
            .FirstOrDefaultAsync(t => t.Name == templateName)
            .ConfigureAwait(false);
        if (template is null)
        {
            return ShippingPackageTemplateErrors.NotFound;
        }

        // A new name is held to the same rules as create: not blank and unique regardless of case.
        if (providedFields.Contains(nameof(PatchShippingPackageTemplate.Name)) && template.Name != data.Name)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                return ShippingPackageTemplateErrors.NameRequired;
            }

            // Leaving out this template's own id lets a case-only rename such as 'Box' to 'BOX'
            // pass, because the exact != test above still sends that rename here.
            if (await _db.ShippingPackageTemplates.AnyAsync(t => t.Name.ToUpper() == data.Name.ToUpper() && t.Id != template.Id).ConfigureAwait(false))
            {
                return ShippingPackageTemplateErrors.DuplicateName;
            }
        }

        var patchResult = PatchApplier.Apply(data, template, providedFields);
        if (patchResult.IsError)
        {
            return patchResult.Errors;
        }

        // A false result means nothing changed, so neither UpdatedDateTime nor the database is
        // touched.
        if (patchResult.Value)
        {
            template.UpdatedDateTime = DateTime.UtcNow;
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }
}
