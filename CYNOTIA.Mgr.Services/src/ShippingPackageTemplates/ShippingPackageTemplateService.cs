/*
 * Creates, updates and deletes template rows through the context, and each write ends in its own
 * SaveChangesAsync call. Create and update run the same sequence. Validate checks the input, a
 * name that matches another template once both sides are upper-cased is rejected, and Copy then
 * moves every field from the input onto the entity. Errors come back as ErrorOr values from
 * ShippingPackageTemplateErrors, not as exceptions.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ShippingPackageTemplates.Models;

namespace CYNOTIA.Mgr.Services.ShippingPackageTemplates;

/// <summary>
/// Creates, updates and deletes shipping package templates. Names are unique regardless of letter
/// case. Packages made from a deleted template keep their dimensions and lose only the link.
/// </summary>
public class ShippingPackageTemplateService : IShippingPackageTemplateService
{
    private readonly ManagerContext _db;

    public ShippingPackageTemplateService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateShippingPackageTemplate data)
    {
        // Validation runs first, so a blank name or a negative size is rejected without touching
        // the database.
        if (Validate(data) is { } error)
        {
            return error;
        }

        // ToUpper on both sides makes the check ignore case: 'Small Box' collides with a stored
        // 'SMALL BOX'.
        if (await _db.ShippingPackageTemplates.AnyAsync(t => t.Name.ToUpper() == data.Name.ToUpper()).ConfigureAwait(false))
        {
            return ShippingPackageTemplateErrors.DuplicateName;
        }

        var now = DateTime.UtcNow;
        // Both timestamps come from one reading of the clock, so a new row starts with
        // CreatedDateTime equal to UpdatedDateTime.
        var template = new ShippingPackageTemplate
        {
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };
        Copy(data, template);
        _db.ShippingPackageTemplates.Add(template);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Id is read after the save, by which time it is set.
        return template.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateShippingPackageTemplate data)
    {
        // Validation comes before the lookup, so invalid data gets a validation error even when
        // the id is unknown.
        if (Validate(data) is { } error)
        {
            return error;
        }

        // Tracked query: the changes Copy makes to this entity are what SaveChangesAsync writes.
        var existing = await _db.ShippingPackageTemplates.FirstOrDefaultAsync(t => t.Id == id).ConfigureAwait(false);
        if (existing is null)
        {
            return ShippingPackageTemplateErrors.NotFound;
        }

        // The template itself is left out, so keeping its name or changing only its case passes.
        if (await _db.ShippingPackageTemplates.AnyAsync(t => t.Name.ToUpper() == data.Name.ToUpper() && t.Id != id).ConfigureAwait(false))
        {
            return ShippingPackageTemplateErrors.DuplicateName;
        }

        Copy(data, existing);
        // Only UpdatedDateTime is stamped; CreatedDateTime keeps its stored value because Copy
        // doesn't touch it.
        existing.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid id)
    {
        var existing = await _db.ShippingPackageTemplates.FirstOrDefaultAsync(t => t.Id == id).ConfigureAwait(false);
        if (existing is null)
        {
            return ShippingPackageTemplateErrors.NotFound;
        }

        // The package link is SetNull in the model, so packages made from it stay and lose the link.
        _db.ShippingPackageTemplates.Remove(existing);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private static Error? Validate(AddOrUpdateShippingPackageTemplate data)
    {
        // Name is checked first, so input with both a blank name and a negative size reports
        // NameRequired.
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return ShippingPackageTemplateErrors.NameRequired;
        }

        // Zero is allowed; only values below zero fail.
        if (data.Length < 0 || data.Width < 0 || data.Height < 0 || data.PackageWeight < 0)
        {
            return ShippingPackageTemplateErrors.NegativeDimensions;
        }

        return null;
    }

    /// <summary>
    /// Overwrites all ten data fields and nothing else, so Id and the timestamps are left to the
    /// callers.
    /// </summary>
    private static void Copy(AddOrUpdateShippingPackageTemplate data, ShippingPackageTemplate template)
    {
        template.Name = data.Name;
        template.PackageCode = data.PackageCode;
        template.ShippingPackageType = data.ShippingPackageType;
        template.Length = data.Length;
        template.Width = data.Width;
        template.Height = data.Height;
        template.PackageWeight = data.PackageWeight;
        template.Upc = data.Upc;
        template.Sequence = data.Sequence;
        template.IsDefault = data.IsDefault;
    }
}
