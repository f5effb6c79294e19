/*
 * Packs an order's picked quantities into one shipping box and lets a caller set a box weight by
 * hand. PackAllOrderLinesAsync loads the device, the box with its items, and the box's order with
 * lines, items and picks. For each requested line it adds the unpacked remainder to the box, logs
 * it, and marks a line Packed once it is fully packed. It then recalculates the box weight and
 * returns the order's boxes. OverrideShippingBoxWeightAsync only checks that the weight is not
 * negative and saves it.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy;

using Dom.Entities;
using Dom.Entities.Enums;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Models;

#pragma warning disable CS0618 // Type or member is obsolete

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Packs the picked quantities of the specified order lines into the specified shipping box.
    /// </summary>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> PackAllOrderLinesAsync(
        OldOrderMgmtPackOrderLinesData data)
    {
        // The device is read untracked because only its name is used, for the history log entries.
        Device? device = await _db.Devices
            .AsNoTracking()
            .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
            .ConfigureAwait(false);
        if (device is null) return Error.NotFound("General.NotFound", "Device not found");

        // The box is tracked with its items so that raising an existing item's quantity below is
        // saved by SaveChangesAsync.
        ShippingBox? shippingBox = await _db.ShippingBoxes.Include(sb => sb.ShippingBoxItems)
            .FirstOrDefaultAsync(sb => sb.Id == data.ShippingBoxId)
            .ConfigureAwait(false);
        if (shippingBox is null) return Error.NotFound("General.NotFound", "Shipping box not found.");

        // The order is found through the box's OrderHeaderId, not through the request. Its lines
        // bring ItemMaster and picks, which the loop and the log entries read.
        OrderHeader? order = await _db.OrderHeaders
            .Include(oh => oh.Batch)
            .Include(oh => oh.OrderDetails)
            .ThenInclude(od => od.ItemMaster)
            .Include(oh => oh.OrderDetails)
            .ThenInclude(od => od.OrderDetailPicks)
            .FirstOrDefaultAsync(od => od.Id == shippingBox.OrderHeaderId)
            .ConfigureAwait(false);
        if (order is null) return Error.NotFound("General.NotFound", "Order not found");

        // Requested ids that do not belong to this order are ignored, and a repeated id still
        // selects its line once.
        IEnumerable<int> orderDetailIds = from ol in data.OrderLines select ol.OrderLineId;

        if (order.OrderDetails != null && Enumerable.Any(order.OrderDetails))
        {
            List<OrderDetail> orderDetails = Enumerable.ToList(from od in order.OrderDetails
                                                               where Enumerable.Contains(orderDetailIds, od.Id)
                                                               select od);

            foreach (OrderDetail detail in orderDetails)
            {
                int pickedQty = detail.OrderDetailPicks.Sum(odp => odp.Quantity);
                // Packed quantity is summed in the database over the line's items in every box.
                // Each pass saves before moving on, so this sum includes earlier passes. Example:
                // picks of 4 and 6 give 10, boxes holding 7 give 3 to pack.
                int packedQty = await _db.ShippingBoxItems
                    .Where(sbi => sbi.OrderDetailId == detail.Id)
                    .SumAsync(sbi => sbi.Quantity)
                    .ConfigureAwait(false);

                // Quantity still to pack is everything picked minus what the order's boxes already
                // hold for the line; a line already fully packed, or over-packed, gives zero or
                // less and is skipped.
                int toPackQty = pickedQty - packedQty;
                if (toPackQty <= 0) continue;

                // Create or update ShippingBoxItem
                ShippingBoxItem? existingItem = shippingBox.ShippingBoxItems.FirstOrDefault(
                    sbi => sbi.OrderDetailId == detail.Id && sbi.LotNumber == "" && sbi.SerialNumber == "");
                if (existingItem != null)
                {
                    existingItem.Quantity += toPackQty;
                }
                else
                {
                    existingItem = new ShippingBoxItem
                    {
                        OrderDetailId = detail.Id,
                        ShippingBoxId = shippingBox.Id,
                        Quantity = toPackQty,
                        UOM = detail.UnitOfMeasure
                    };
                    _db.ShippingBoxItems.Add(existingItem);
                }

                // The item is saved before the log entry is written, so each pack is persisted
                // even if the logging fails later.
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // Write HistoryLog for this packed item
                DbSet<HistoryLog> historyLogs = _db.HistoryLogs;
                // Qty1 records the item's total in this box after the add, not the amount just
                // added. Example: 3 already in the box plus 2 gives "5".
                HistoryLog item = new HistoryLog
                {
                    OrderNumber = detail.OrderHeader.OrderNumber,
                    BoxLabel = shippingBox.Label,
                    Device = device.Name,
                    Batch = detail.OrderHeader.Batch?.Name ?? string.Empty,
                    User = shippingBox.User,
                    Type = HistoryLogRecordType.PackingItemAdded,
                    ItemNumber = detail.ItemMaster.ItemNumber,
                    Qty1 = existingItem.Quantity.ToString(),
                    RecordDateTime = DateTime.UtcNow,
                    Attributes = detail.OrderHeader.ExternalId,
                    CustomField1 = shippingBox.OrderHeader!.CustomField1,
                    CustomField2 = shippingBox.OrderHeader.CustomField2,
                    CustomField3 = shippingBox.OrderHeader.CustomField3,
                    CustomField4 = shippingBox.OrderHeader.CustomField4,
                    CustomField5 = shippingBox.OrderHeader.CustomField5?.ToString() ?? string.Empty
                };

                historyLogs.Add(item);
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // Adding the packed amount brings packedQty up to pickedQty, so the check below
                // uses this pass's outcome without a second query.
                packedQty += toPackQty;

                // mark as packed if fully packed
                if (pickedQty == packedQty)
                {
                    // The cart is kept in PreviousCartId before CurrentCartId is cleared, so the
                    // line's last cart is still recorded.
                    if (detail.CurrentCartId != null)
                        detail.PreviousCartId = detail.CurrentCartId;

                    detail.CurrentCartId = null;

                    // Every pick of the line is flagged complete, not only the picks that fed this
                    // box.
                    foreach (OrderDetailPick orderDetailPick in detail.OrderDetailPicks) orderDetailPick.PackComplete = true;

                    detail.Status = OrderDetailStatus.Packed;
                }

                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        // The box weight is recalculated once, after all lines are packed, and is then saved.
        await RecalculateShippingBoxWeightAsync(shippingBox).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // A null result from GetShippingBoxesAsync becomes an empty list, so the caller never
        // receives null on success.
        return await GetShippingBoxesAsync(order.Id).ConfigureAwait(false) ??
               new List<OldOrderMgmtPackingShippingBox>();
    }

    /// <summary>
    /// Overrides the weight of the specified shipping box.
    /// </summary>
    public async Task<ErrorOr<Success>> OverrideShippingBoxWeightAsync(int shippingBoxId, decimal weight)
    {
        // Zero is an accepted weight; only negative values are rejected.
        if (weight < 0)
            return Error.Validation("General.Validation", "Weight must be greater than or equal to zero.");

        var shippingBox = await _db.ShippingBoxes.FirstOrDefaultAsync(sb => sb.Id == shippingBoxId)
            .ConfigureAwait(false);
        if (shippingBox is null) return Error.NotFound("General.NotFound", "Shipping box not found.");

        // The given weight is stored as is, with no recalculation from the box's items.
        shippingBox.Weight = weight;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }
}
