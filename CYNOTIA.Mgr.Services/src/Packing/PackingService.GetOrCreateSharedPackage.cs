/*
 * Adds a new open package to a consolidation being packed at a device, making it the
 * consolidation's single active package. It stops with an error if the consolidation is on hold,
 * or if the device or consolidation is not found. A helper picks which fulfillment the package
 * belongs to. The package is numbered after the consolidation's highest package number and given a
 * label. The other packages are deactivated, a history entry is written, and everything is saved
 * before an added-package event is published.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.ShippingPackages;

namespace CYNOTIA.Mgr.Services.Packing;

public partial class PackingService : IPackingService
{
    public async Task<ErrorOr<ShippingPackage>> GetOrCreateSharedPackageAsync(int deviceId, Guid consolidationId, string? lpn)
    {
        ErrorOr<Success> consolidationNotOnHoldCheck = await ConsolidationNotOnHoldCheckAsync(consolidationId).ConfigureAwait(false);
        if (consolidationNotOnHoldCheck.IsError)
            return consolidationNotOnHoldCheck.Errors;

        // The device is only read for its name, last user and location name, so it is loaded
        // untracked with its location.
        Device? device = await _db.Devices.AsNoTracking()
            .Include(d => d.Location)
            .FirstOrDefaultAsync(d => d.Id == deviceId)
            .ConfigureAwait(false);
        if (device is null)
            return Error.NotFound("General.NotFound", "Device not found.");

        FulfillableConsolidation? consolidation = await _db.FulfillableConsolidations
            .Include(c => c.PackingProcess)
            .FirstOrDefaultAsync(c => c.Id == consolidationId)
            .ConfigureAwait(false);
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Consolidation not found.");

        // A consolidation with no packing process is treated as allowing several packages per
        // fulfillment.
        bool singlePackagePerFulfillment = consolidation.PackingProcess?.SinglePackagePerFulfillment ?? false;

        ErrorOr<Guid> fulfillmentIdResult = await ResolveFulfillmentForNewPackageAsync(consolidationId, singlePackagePerFulfillment).ConfigureAwait(false);
        if (fulfillmentIdResult.IsError)
            return fulfillmentIdResult.Errors;
        Guid fulfillmentId = fulfillmentIdResult.Value;

        // If no fulfillment row matches, this is null and the label and history fields below get
        // null values.
        var fulfillmentInfo = await _db.OrderFulfillments.AsNoTracking()
            .Where(of => of.Id == fulfillmentId)
            .Select(of => new
            {
                of.OrderFulfillmentNumber,
                of.CustomField1,
                of.CustomField2,
                of.CustomField3,
                of.CustomField4,
                of.CustomField5,
                ExternalId = of.Order != null ? of.Order.ExternalId : null
            })
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // Numbering spans every fulfillment in the consolidation, not just the chosen one; with
        // packages 1, 2 and 3 the next is 4, and with none the null maximum becomes 0, so the
        // first is 1.
        int maxPackageNumber = await _db.ShippingPackages
            .Where(sp => sp.OrderFulfillment!.FulfillableConsolidationId == consolidationId)
            .MaxAsync(sp => (int?)sp.PackageNumber)
            .ConfigureAwait(false) ?? 0;
        int nextPackageNumber = maxPackageNumber + 1;

        string packageLabel = await ResolvePackageLabelAsync(fulfillmentInfo?.OrderFulfillmentNumber, nextPackageNumber, lpn).ConfigureAwait(false);

        ShippingPackage shippingPackage = new()
        {
            OrderFulfillmentId = fulfillmentId,
            PackageNumber = nextPackageNumber,
            Label = packageLabel,
            Status = ShippingPackageStatus.Open,
            IsActive = true,
            Device = device.Name ?? string.Empty,
            CreatedSource = "Packing",
            UpdatedBy = device.LastUserName ?? string.Empty
        };

        _db.ShippingPackages.Add(shippingPackage);

        // This update runs in the database at once, before the save below, so it reaches only
        // packages already stored and leaves the new, still unsaved package active.
        await _db.ShippingPackages
            .Where(sp => sp.OrderFulfillment!.FulfillableConsolidationId == consolidationId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(sp => sp.IsActive, false))
            .ConfigureAwait(false);

        shippingPackage.IsActive = true;

        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = fulfillmentInfo?.OrderFulfillmentNumber,
            BoxLabel = shippingPackage.Label,
            Location1 = device.Location?.Name,
            Device = device.Name,
            User = device.LastUserName,
            Type = HistoryLogRecordType.PackingBoxAdded,
            RecordDateTime = DateTime.UtcNow,
            Attributes = fulfillmentInfo?.ExternalId,
            CustomField1 = fulfillmentInfo?.CustomField1,
            CustomField2 = fulfillmentInfo?.CustomField2,
            CustomField3 = fulfillmentInfo?.CustomField3,
            CustomField4 = fulfillmentInfo?.CustomField4,
            CustomField5 = fulfillmentInfo?.CustomField5?.ToString() ?? string.Empty
        });

        // The event is published only after the save, so it carries the stored package's Id.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await _publisher.Publish(new ShippingPackageAddedEvent(shippingPackage.Id)).ConfigureAwait(false);

        return shippingPackage;
    }
}
