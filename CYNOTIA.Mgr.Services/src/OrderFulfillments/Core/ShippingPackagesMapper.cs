/*
 * Merges a request's packages into a fulfillment's tracked package collection without saving.
 * ApplyAsync first loads three things: the consolidation's line ids, the fulfillment's stored
 * packages with their items and tags, and the highest package number in the consolidation. For
 * each requested package it checks the item lines and the named template, then matches a stored
 * package by number or creates one. It then overwrites the package's fields and rebuilds its
 * items. An invalid package ends the call with an error, but changes already made to earlier
 * packages and their tags stay on the tracked entities.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.Tags;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Core;

/// <summary>
/// Written for OrderFulfillmentCreateService and OrderFulfillmentUpdateService (not shipped): copies
/// the caller's packages onto a fulfillment. A package whose number the fulfillment already has is
/// changed in place; any other package is added and returned, so the caller can announce it after
/// saving. Nothing is saved here.
/// </summary>
public static class ShippingPackagesMapper
{
    /// <summary>
    /// Returns only the packages created in this call. Updated packages are changed in place
    /// through change tracking. updatedBy is stamped on every package and item touched.
    /// </summary>
    public static async Task<ErrorOr<List<ShippingPackage>>> ApplyAsync(
        OrderFulfillment fulfillment,
        Guid consolidationId,
        List<AddOrUpdateShippingPackage>? packages,
        ManagerContext db,
        ITagService tagService,
        string updatedBy)
    {
        var added = new List<ShippingPackage>();
        // A null or empty list returns an empty result before any query runs, so the fulfillment
        // is left untouched.
        if (packages is null || packages.Count == 0)
        {
            return added;
        }

        // Package items may only point at lines of the fulfillment's consolidation.
        var lineIds = await db.FulfillableConsolidationLines
            .Where(l => l.ConsolidationId == consolidationId)
            .Select(l => l.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // A fulfillment not saved yet (create) has no packages to update.
        var existing = fulfillment.Id == Guid.Empty
            ? []
            : await db.ShippingPackages
                .Include(sp => sp.ShippingPackageItems)
                .Include(sp => sp.Tags)
                .Where(sp => sp.OrderFulfillmentId == fulfillment.Id)
                .ToListAsync()
                .ConfigureAwait(false);

        // Numbering spans the whole consolidation, as in packing.
        int nextNumber = (await db.ShippingPackages
            .Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId)
            .MaxAsync(sp => (int?)sp.PackageNumber)
            .ConfigureAwait(false) ?? 0) + 1;

        // One timestamp is shared by every package and item written in this call.
        var now = DateTime.UtcNow;
        foreach (var data in packages)
        {
            var items = data.Items ?? [];
            // Checked against the ids loaded above. The first item whose line is outside the
            // consolidation fails the whole call with a validation error that names that line id.
            var strayLine = items.FirstOrDefault(i => !lineIds.Contains(i.FulfillableConsolidationLineId));
            if (strayLine is not null)
            {
                return Error.Validation("General.Validation",
                    $"Consolidation line {strayLine.FulfillableConsolidationLineId} is not part of the fulfillment's consolidation.");
            }

            // Stays null when no template name is given. That clears the template link of an
            // updated package below and leaves its dimensions to the request or the stored values.
            ShippingPackageTemplate? template = null;
            if (!string.IsNullOrWhiteSpace(data.ShippingPackageTemplateName))
            {
                template = await db.ShippingPackageTemplates
                    .FirstOrDefaultAsync(t => t.Name == data.ShippingPackageTemplateName)
                    .ConfigureAwait(false);
                if (template is null)
                {
                    return Error.NotFound("General.NotFound",
                        $"Could not find shipping package template '{data.ShippingPackageTemplateName}'.");
                }
            }

            // Matching is by PackageNumber among this fulfillment's stored packages only. A
            // request without a number always creates a package, and so does a number the
            // fulfillment does not have yet; the new package keeps that number.
            var package = data.PackageNumber is int number ? existing.FirstOrDefault(p => p.PackageNumber == number) : null;
            if (package is null)
            {
                package = new ShippingPackage
                {
                    PackageNumber = data.PackageNumber ?? nextNumber,
                    CreatedSource = data.CreatedSource,
                    CreatedDateTime = now,
                };
                // Keeps automatic numbering ahead of explicit numbers. With nextNumber 4 and a
                // requested number 9, the package gets 9 and nextNumber becomes 10. An unnumbered
                // package would get 4 and move nextNumber to 5.
                nextNumber = Math.Max(nextNumber, package.PackageNumber) + 1;
                fulfillment.ShippingPackages.Add(package);
                added.Add(package);
                // A new package gets the request's tags attached. A stored package has its tags
                // replaced in the else branch.
                await tagService.ResolveAndAttachAsync(package.Tags, data.Tags ?? [], updatedBy).ConfigureAwait(false);
            }
            else
            {
                // The stored items are removed from the context and from the collection. The items
                // loop below rebuilds them from the request, so an update that sends no items
                // leaves the package empty.
                db.ShippingPackageItems.RemoveRange(package.ShippingPackageItems);
                package.ShippingPackageItems.Clear();
                await tagService.ReplaceAttachedTagsAsync(package.Tags, data.Tags ?? [], updatedBy).ConfigureAwait(false);
            }

            package.Status = data.Status;
            package.IsActive = data.IsActive;
            package.Label = data.Label;
            package.ShippingPackageTemplate = template;
            package.ShippingPackageTemplateId = template?.Id;
            // Dimensions left out come from the template when one is named.
            package.Length = data.Length ?? template?.Length ?? package.Length;
            package.Width = data.Width ?? template?.Width ?? package.Width;
            package.Height = data.Height ?? template?.Height ?? package.Height;
            package.NetWeight = data.Weight ?? package.NetWeight;
            package.WeightUnit = data.WeightUnit;
            package.Device = data.Device;
            package.User = data.User;
            package.TrackingNumber = data.TrackingNumber;
            package.ShipmentStatus = data.ShipmentStatus;
            package.ShippedUtc = data.ShippedUtc;
            package.UpdatedBy = updatedBy;
            package.UpdatedDateTime = now;

            // By now every field has been copied from the request. Status, label, tracking and the
            // like are overwritten even when null. Length, width and height fall back to the
            // template and then to the stored value. Weight falls back only to the stored value.
            foreach (var item in items)
            {
                package.ShippingPackageItems.Add(new ShippingPackageItem
                {
                    Quantity = item.Quantity,
                    SerialNumber = item.SerialNumber,
                    LotNumber = item.LotNumber,
                    FulfillableConsolidationLineId = item.FulfillableConsolidationLineId,
                    UpdatedBy = updatedBy,
                    UpdatedDateTime = now,
                    CreatedDateTime = now,
                });
            }
        }

        // Packages from every branch are already attached to the fulfillment's collection; the
        // caller's save persists them.
        return added;
    }
}
