/*
 * Packs picked order lines into a shipping box and lets a box's dimensions be set by hand; both
 * operations return the order's full box list from GetShippingBoxesAsync. PackOrderLinesAsync
 * loads the device and the box, then works through the requested lines in order. For each line it
 * checks the quantity against picked minus already packed, adds or increments a box item, and
 * saves before moving on. When a line's packed total equals its picked total, the line is marked
 * packed, its cart is released and its picks are flagged complete. History entries are written
 * once after the loop, and the box weight is recalculated only when every line succeeded.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> UpdateCustomShippingBoxDimsAsync(OldOrderMgmtUpdateCustomBoxDimsData data)
    {
        var item = await _db.ShippingBoxes
            .FirstOrDefaultAsync(sb => sb.Id == data.ShippingBoxId)
            .ConfigureAwait(false);

        // An unknown box returns NotFound before any change is made.
        if (item == null)
        {
            return Error.NotFound("General.NotFound", "Shipping box not found");
        }

        // update the item
        item.Length = data.Length;
        item.Width = data.Width;
        item.Height = data.Height;
        // Clearing BoxAttributesId means the box no longer refers to a BoxAttributes record once
        // its sizes are set by hand.
        item.BoxAttributesId = null;
        // The save must happen before GetShippingBoxesAsync runs, so the returned list shows the
        // new dimensions.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // return all shipping boxes for this order
        return await GetShippingBoxesAsync(item.OrderHeaderId).ConfigureAwait(false) ?? [];
    }

    /// <summary>
    /// Each line is saved as it is processed, so if a later line fails, the earlier lines stay
    /// packed and the caller gets a validation error instead of the box list.
    /// </summary>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> PackOrderLinesAsync(OldOrderMgmtPackOrderLinesData data)
    {
        var device = await _db.Devices
            .AsNoTracking()
            .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
            .ConfigureAwait(false);

        if (device == null)
        {
            return Error.NotFound("General.NotFound", "Device not found.");
        }

        // The box is loaded tracked, with its OrderHeader, because the header's custom fields fill
        // each history entry and the same entity is passed to RecalculateShippingBoxWeightAsync.
        var shippingBox = await _db.ShippingBoxes
            .Include(sb => sb.OrderHeader)
            .Include(sb => sb.BoxAttributes)
            .Include(sb => sb.ShippingBoxItems)
                .ThenInclude(sbi => sbi.OrderDetail)
            .FirstOrDefaultAsync(sb => sb.Id == data.ShippingBoxId)
            .ConfigureAwait(false);

        if (shippingBox == null)
        {
            return Error.NotFound("General.NotFound", "Shipping box not found.");
        }

        // A null errorMsg means every line succeeded. Each assignment is followed by a break, so
        // at most one message is recorded.
        string? errorMsg = default;
        var histories = new List<HistoryLog>();

        // for each requested line item to pack....
        foreach (var dataLine in data.OrderLines)
        {

            // get the order line (includes any related shipping box items joined to this line)
            var line = await _db.OrderDetails
                .Include(od => od.ItemMaster)
                .Include(od => od.OrderDetailPicks)
                .Include(od => od.ShippingBoxItems)
                .Include(od => od.OrderHeader)
                    .ThenInclude(oh => oh.Batch)
                .FirstOrDefaultAsync(od => od.Id == dataLine.OrderLineId)
                .ConfigureAwait(false);

            if (line == null)
            {
                errorMsg = "Order line not found.";
                break;
            }

            var pickedQty = line.OrderDetailPicks.Sum(odp => odp.Quantity);
            // packedQty counts this line's items across every box, not just this one. Example:
            // picked 10, packed 6, request 4 gives 10-(6+4)=0 and passes; a request of 5 gives -1
            // and is rejected.
            var packedQty = line.ShippingBoxItems.Sum(sbi => sbi.Quantity);

            // make sure number to pack is valid
            if (dataLine.QtyToPack > 0 && pickedQty - (packedQty + dataLine.QtyToPack) >= 0)
            {
                // add or update the line item to the box
                var shippingBoxItem = await _db.ShippingBoxItems
                    .FirstOrDefaultAsync(sbi => sbi.ShippingBoxId == shippingBox.Id && sbi.OrderDetailId == line.Id && sbi.LotNumber == dataLine.LotNumber && sbi.SerialNumber == dataLine.SerialNumber)
                    .ConfigureAwait(false);
                // A match needs the same box, line, lot and serial. A different lot or serial in
                // the same box becomes a separate item.
                if (shippingBoxItem != null)
                {
                    shippingBoxItem.Quantity += dataLine.QtyToPack;
                }
                else
                {
                    shippingBoxItem = new ShippingBoxItem
                    {
                        OrderDetailId = line.Id,
                        ShippingBoxId = shippingBox.Id,
                        Quantity = dataLine.QtyToPack,
                        UOM = line.UnitOfMeasure,
                        LotNumber = dataLine.LotNumber,
                        SerialNumber = dataLine.SerialNumber
                    };
                    _db.ShippingBoxItems.Add(shippingBoxItem);
                }
                // This save is needed so the database SumAsync below includes the quantity just
                // added.
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // are we done packing this line item?
                // get the total packed qty for this line
                var totalQtyPacked = await _db.ShippingBoxItems
                    .Where(sbi => sbi.OrderDetailId == line.Id)
                    .SumAsync(sbi => sbi.Quantity)
                    .ConfigureAwait(false);
                // Example: picked 10, 6 packed earlier, 4 packed now gives a total of 10, so the
                // line becomes Packed. A partial total leaves the line's status and cart
                // untouched.
                if (pickedQty == totalQtyPacked)
                {
                    // remember our current cart in case it is being put away...
                    if (line.CurrentCartId != null)
                    {
                        // PreviousCartId is overwritten only when a current cart exists, so an
                        // earlier value is not replaced with null.
                        line.PreviousCartId = line.CurrentCartId;
                    }
                    // reset the current cart so it can be used again for picking
                    line.CurrentCartId = null;

                    // set our detail picks to pack complete. this will help later
                    // when we are trying to pick for the next order line so that 
                    // we don't show as available any picks that are now packed.
                    foreach (var odp in line.OrderDetailPicks)
                    {
                        odp.PackComplete = true;
                    }

                    line.Status = OrderDetailStatus.Packed;
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }

                // One entry is added per packed request. It records the quantity requested in this
                // call, not the running total.
                histories.Add(
                    new HistoryLog
                    {
                        OrderNumber = line.OrderHeader.OrderNumber,
                        Batch = line.OrderHeader.Batch?.Name ?? string.Empty,
                        BoxLabel = shippingBox.Label,
                        User = shippingBox.User,
                        Device = device.Name,
                        Type = HistoryLogRecordType.PackingItemAdded,
                        ItemNumber = line.ItemMaster.ItemNumber,
                        Lot = dataLine.LotNumber,
                        Serial = dataLine.SerialNumber,
                        Qty1 = dataLine.QtyToPack.ToString(),
                        RecordDateTime = DateTime.UtcNow,
                        Attributes = line.OrderHeader.ExternalId,
                        CustomField1 = shippingBox.OrderHeader.CustomField1,
                        CustomField2 = shippingBox.OrderHeader.CustomField2,
                        CustomField3 = shippingBox.OrderHeader.CustomField3,
                        CustomField4 = shippingBox.OrderHeader.CustomField4,
                        CustomField5 = shippingBox.OrderHeader.CustomField5.ToString() ?? string.Empty,
                    }
                    );
            }
            else
            {
                // A zero or negative quantity, or one exceeding the picked remainder, stops the
                // loop, and later requested lines are skipped.
                errorMsg = $"Invalid quantity to pack ({dataLine.QtyToPack})";
                break;
            }
        }

        // save the history logs
        if (histories.Any())
        {
            // Histories are saved before the error check, so lines packed before a failure still
            // get their log entries.
            _db.HistoryLogs.AddRange(histories);
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        
        if (!string.IsNullOrEmpty(errorMsg))
        {
            return Error.Validation("General.Validation", errorMsg);
        }

        // Weight is recalculated only after full success, because the error return comes first.
        await RecalculateShippingBoxWeightAsync(shippingBox).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);


        // The ?? [] fallback yields an empty list if GetShippingBoxesAsync returns null.
        return await GetShippingBoxesAsync(shippingBox.OrderHeaderId).ConfigureAwait(false) ?? [];
    }

}
