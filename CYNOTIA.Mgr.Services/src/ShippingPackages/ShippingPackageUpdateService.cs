/*
 * Changes stored shipping packages along two paths. UpdateAsync validates the caller and values,
 * overwrites label, dimensions, weights and tracking number, saves, then replaces tags when a list
 * is given. PatchAsync lets PatchApplier copy only the provided fields onto the loaded entity,
 * re-checks the resulting values, and saves only when the apply result says so.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ShippingPackages.Models;
using CYNOTIA.Mgr.Services.Tags;

namespace CYNOTIA.Mgr.Services.ShippingPackages;

public class ShippingPackageUpdateService : IShippingPackageUpdateService
{
    private readonly ManagerContext db;
    private readonly ITagService tagService;

    public ShippingPackageUpdateService(ManagerContext db, ITagService tagService)
    {
        this.db = db;
        this.tagService = tagService;
    }

    /// <summary>
    /// All input checks run before the query, so invalid input returns without touching the
    /// database.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(
        Guid packageId, UpdateShippingPackage data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by cannot be blank.");
        }

        // Any single negative value rejects the update, e.g. Length 10 and Width -1 yields
        // NegativeDimensions.
        if (data.Length < 0 || data.Width < 0 || data.Height < 0)
        {
            return ShippingPackageErrors.NegativeDimensions;
        }

        if (data.NetWeight < 0 || data.TareWeight < 0)
        {
            return ShippingPackageErrors.NegativeWeight;
        }

        var existing = await db.ShippingPackages
            .FirstOrDefaultAsync(p => p.Id == packageId)
            .ConfigureAwait(false);

        if (existing is null)
        {
            return ShippingPackageErrors.NotFound;
        }

        // Blank labels are stored as null and others trimmed, e.g. "  Box A " becomes "Box A".
        existing.Label = string.IsNullOrWhiteSpace(data.Label) ? null : data.Label.Trim();
        existing.Length = data.Length;
        existing.Width = data.Width;
        existing.Height = data.Height;
        existing.NetWeight = data.NetWeight;
        existing.TareWeight = data.TareWeight;
        existing.TrackingNumber = data.TrackingNumber;
        existing.UpdatedBy = updatedBy;
        existing.UpdatedDateTime = DateTime.UtcNow;

        // Fields are saved before tags, so a later tag failure returns errors while these changes
        // stay saved.
        await db.SaveChangesAsync().ConfigureAwait(false);

        // Null Tags leaves tags alone here; any non-null list, even empty, goes to
        // SetEntityTagsAsync.
        if (data.Tags is not null)
        {
            var tagResult = await tagService
                .SetEntityTagsAsync(packageId, TaggableEntityType.ShippingPackage, data.Tags)
                .ConfigureAwait(false);

            if (tagResult.IsError)
            {
                return tagResult.Errors;
            }
        }

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> PatchAsync(
        Guid packageId, PatchShippingPackage data, HashSet<string> providedFields)
    {
        if (providedFields.Count == 0)
        {
            return Error.Validation("General.Validation",
                "At least one property must be provided to apply patch operation.");
        }

        var existing = await db.ShippingPackages
            .FirstOrDefaultAsync(p => p.Id == packageId)
            .ConfigureAwait(false);

        if (existing is null)
        {
            return ShippingPackageErrors.NotFound;
        }

        // Apply writes the provided fields onto the tracked entity; its bool decides below whether
        // to save.
        var applied = PatchApplier.Apply(data, existing, providedFields);

        if (applied.IsError)
        {
            return applied.Errors;
        }

        // The same negative-value checks as UpdateAsync run on the patched values. This path does
        // not set UpdatedBy.
        if (existing.Length < 0 || existing.Width < 0 || existing.Height < 0)
        {
            // Returning here skips SaveChangesAsync, so this call writes none of the patched
            // values.
            return ShippingPackageErrors.NegativeDimensions;
        }

        if (existing.NetWeight < 0 || existing.TareWeight < 0)
        {
            return ShippingPackageErrors.NegativeWeight;
        }

        // A false result still returns Success, with no timestamp change and no save.
        if (applied.Value)
        {
            existing.UpdatedDateTime = DateTime.UtcNow;
            await db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }
}
