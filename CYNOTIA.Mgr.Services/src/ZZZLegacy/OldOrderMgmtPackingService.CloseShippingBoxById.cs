/*
 * Closes one shipping box, writes packing history, raises completion messages through
 * caller-supplied actions, and updates pack status on each order detail in the box. The box is
 * loaded with its attributes, items and order graph, checked for existence and prior completion,
 * then marked complete. One history record is written per box item and saved before the box
 * message is raised. A box-level history record is then saved, and the order-level completion step
 * runs before per-detail pack flags and statuses are set. All records and pack timestamps share
 * one completion time.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using ErrorOr;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Closes a shipping box
    /// </summary>
    /// <param name="shippingBoxId">The shipping box id to close</param>
    /// <param name="updatedBy">Indicates who has closed the box</param>
    /// <param name="packingBoxCompleteAction">Invokes the associated action from the message system</param>
    /// <param name="fulfillmentPackingCompleteAction">Invokes the associated action from the message system</param>
    /// <returns>ErrorOr success if valid box value</returns>
    private async Task<ErrorOr<Success>> CloseShippingBoxAsync(int shippingBoxId,
                                                      string? updatedBy,
                                                      Action<PackingBoxComplete> packingBoxCompleteAction,
                                                      Action<FulfillmentPackComplete> fulfillmentPackingCompleteAction)
    {
        // Get the shipping box
        var box = await _db.ShippingBoxes.Include(sb => sb.BoxAttributes)
                                          .Include(sb => sb.ShippingBoxItems)
                                          .Include(sb => sb.ShippingBoxItems).ThenInclude(sbi => sbi.OrderDetail)
                                          .Include(sb => sb.ShippingBoxItems).ThenInclude(sbi => sbi.OrderDetail).ThenInclude(od => od.ItemMaster)
                                          .Include(sb => sb.OrderHeader)
                                          .Include(sb => sb.OrderHeader).ThenInclude(oh => oh.ShippingBoxes)
                                          .Include(sb => sb.OrderHeader).ThenInclude(oh => oh.OrderDetails)
                                          .Include(sb => sb.OrderHeader).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.ItemMaster)
                                          .Include(sb => sb.OrderHeader).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
                                          .Include(sb => sb.OrderHeader).ThenInclude(oh => oh.OrderDetails).ThenInclude(od => od.ShippingBoxItems)
                                          .FirstOrDefaultAsync(sb => sb.Id == shippingBoxId);

        // Invalid box information
        if (box == null)
        {
            // A missing id stops here before anything is changed or logged.
            return Error.NotFound("Invalid shipping box.");
        }

        // Box is already closed
        if (box.Status == ShippingBoxStatus.Complete)
        {
            // Closing a box twice is refused, so repeated calls cannot add duplicate history
            // records or messages.
            return Error.Conflict("General.Conflict", "Shipping box is already closed.");
        }

        // Update the box status
        box.Status = ShippingBoxStatus.Complete;
        // May be null; the same value is copied into the message and every history record below.
        box.User = updatedBy;
        // Taken once so each item record, the box record and every detail's
        // PackingCompletedDateTime carry an identical timestamp.
        var completedTime = DateTime.UtcNow;

        // Foreach item in the box, create a history log record
        foreach (var lpn in box.ShippingBoxItems)
        {
            // One record per box item; a box with no items writes no item records here but still
            // gets the box-level record later.
            var historyLog = new HistoryLog
            {
                OrderNumber = box.OrderHeader.OrderNumber,
                BoxLabel = box.Label,
                Location1 = null,
                Device = box.Device
            };

            // Batch may be null
            historyLog.Batch = box.OrderHeader != null ? (box.OrderHeader.Batch != null ? box.OrderHeader.Batch.Name : "") : "";

            historyLog.User = updatedBy;
            historyLog.Type = HistoryLogRecordType.PackingBoxComplete;
            historyLog.ItemNumber = lpn.OrderDetail.ItemMaster.ItemNumber;
            historyLog.Lot = lpn.LotNumber;
            historyLog.Serial = lpn.SerialNumber;
            historyLog.Qty1 = lpn.Quantity.ToString();
            historyLog.UOM = lpn.UOM.ToUOMString();
            historyLog.RecordDateTime = completedTime;
            historyLog.Attributes = box.OrderHeader.ExternalId;
            historyLog.CustomField1 = box.OrderHeader.CustomField1;
            historyLog.CustomField2 = box.OrderHeader.CustomField2;
            historyLog.CustomField3 = box.OrderHeader.CustomField3;
            historyLog.CustomField4 = box.OrderHeader.CustomField4;
            // CustomField5 is nullable, so a missing value is written as an empty string rather
            // than null.
            historyLog.CustomField5 = box.OrderHeader.CustomField5 == null ? "" : box.OrderHeader.CustomField5.Value.ToString();

            // Added to the context only; nothing is written until the save below.
            _db.HistoryLogs.Add(historyLog);
        }

        // Persists the Complete status together with the item records, so a later close of the
        // same box meets the conflict check above.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Trigger an active message
        var packageComplete = new PackingBoxComplete
        {
            OrderNumber = box.OrderHeader.OrderNumber,
            HostId = box.OrderHeader.ExternalId,
            BoxNumber = box.BoxNumber,
            Label = box.Label,
            User = box.User,
            Weight = box.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
            Cube = box.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
            BoxCode = box.BoxAttributes?.BoxCode ?? string.Empty,
            BoxInfo = new BoxInfo
            {
                Height = box.BoxAttributes?.Height ?? box.Height,
                Length = box.BoxAttributes?.Length ?? box.Length,
                Width = box.BoxAttributes?.Width ?? box.Width,
                BoxWeight = box.BoxAttributes?.BoxWeight
            },
            BoxWeight = box.Weight,
            Items = box.ShippingBoxItems.Select(sbi => new PackingBoxItem
            {
                HostId = sbi.OrderDetail.HostId,
                LineNumber = sbi.OrderDetail.LineNumber,
                ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                LotNumber = sbi.LotNumber,
                SerialNumber = sbi.SerialNumber,
                Quantity = sbi.Quantity,
                UOM = sbi.UOM,
                BundleNumber = sbi.OrderDetail?.BundleNumber
            }).ToList()
        };

        // Runs only after the box status and item records are saved.
        packingBoxCompleteAction(packageComplete);

        // Each dimension is formatted with two decimals using the current culture; for example
        // length 12.5, width 8 and height 4 give "12.50x8.00x4.00". These are the box's own
        // dimensions, not the BoxAttributes values preferred in the message above.
        var attribute = $"{string.Format("{0:0.00}", box.Length)}x{string.Format("{0:0.00}", box.Width)}x{string.Format("{0:0.00}", box.Height)}";
        // Box-level record without item data: Attributes carries the dimension string and Notes
        // the box code, or empty when the box has no attributes.
        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = box.OrderHeader.OrderNumber,
            BoxLabel = box.Label,
            Device = box.Device,
            User = updatedBy,
            Type = HistoryLogRecordType.PackingBoxComplete,
            RecordDateTime = completedTime,
            Attributes = attribute,
            Notes = box.BoxAttributes?.BoxCode ?? string.Empty,
            CustomField1 = box.OrderHeader.CustomField1,
            CustomField2 = box.OrderHeader.CustomField2,
            CustomField3 = box.OrderHeader.CustomField3,
            CustomField4 = box.OrderHeader.CustomField4,
            CustomField5 = box.OrderHeader.CustomField5 == null ? "" : box.OrderHeader.CustomField5.Value.ToString()
        });
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // If these were all of the pack details for the order pick, update order pick detail status and clear it's cart
        var device = box.Device ?? "";
        // Device is defaulted to an empty string because the box may have none. The box and its
        // history records are already saved by this point, so an error returned here leaves them
        // stored as complete.
        var ret = await OrderPackedComplete(box.OrderHeaderId, updatedBy, device, fulfillmentPackingCompleteAction);
        if (ret.IsError)
            return ret;

        foreach (var item in box.ShippingBoxItems)
        {
            // od.ShippingBoxItems was loaded through the order header, so it covers this detail's
            // items in every box of the order, not only this one.
            var od = item.OrderDetail;

            // Sum quantities before the update
            var totalPickedQuantity = od.OrderDetailPicks.Sum(odp => odp.Quantity);
            // Treated as zero when the collection is null.
            var totalPackedQuantity = od.ShippingBoxItems?.Sum(sbi => sbi.Quantity) ?? 0;

            // Update Pack Complete flags
            foreach (var odp in od.OrderDetailPicks)
            {
                // Every pick of the detail is flagged, so the All checks below hold and the branch
                // is decided by the quantity comparisons alone.
                odp.PackComplete = true;
            }

            // Packing is complete for the order detail
            if (od.OrderDetailPicks.All(odp => odp.PackComplete) && totalPickedQuantity == totalPackedQuantity && totalPickedQuantity == od.Quantity)
            {
                // Reached when picked, packed and ordered quantities all match; for example
                // ordered 10, picks 4 and 6, packed 10 across boxes.
                od.Status = OrderDetailStatus.Complete;
                od.PackStatus = PackStatus.Packed;
                od.PackingCompletedDateTime = completedTime;
                if (od.CurrentCart != null)
                {
                    // The cart is remembered as the previous one before the current cart is
                    // cleared.
                    od.PreviousCartId = od.CurrentCartId;
                }
                od.CurrentCartId = null;

            }
            // Packing is not complete for the order detail
            else if (od.OrderDetailPicks.All(odp => odp.PackComplete) && totalPickedQuantity == totalPackedQuantity && totalPickedQuantity <= od.Quantity)
            {
                // Reached when picked equals packed but is below the ordered quantity; for example
                // ordered 10, picked 8, packed 8. The order detail's Status is not changed in this
                // case.
                od.PackStatus = PackStatus.PackedWithShortPacks;
                od.PackingCompletedDateTime = completedTime;
                if (od.CurrentCart != null)
                {
                    od.PreviousCartId = od.CurrentCartId;
                }
                od.CurrentCartId = null;
            }
            else
            {
                // Covers packed differing from picked (picked 10, packed 6) and picked exceeding
                // ordered; cart and completion time stay as they are.
                od.PackStatus = PackStatus.PartiallyPacked;
            }
        }

        // Success is returned once every item's order detail has been given a pack status.
        return new Success();
    }
}
