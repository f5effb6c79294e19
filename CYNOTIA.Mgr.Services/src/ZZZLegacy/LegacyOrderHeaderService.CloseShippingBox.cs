/*
 * Closes one shipping box and records the packing activity for its order. The box is marked
 * complete and saved, then one history record is written per box item, and the order's lock is
 * cleared. If the order's status is Complete, the order is reloaded with all its boxes, details
 * and picks to check whether everything picked is now boxed. If so, the order is flagged packed, a
 * packing-complete record is logged, and a full-order payload goes to the first callback. A
 * per-box payload is then built and handed to the second callback, and any error in that step is
 * logged instead of thrown.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

#pragma warning disable CS0618
public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    /// <summary>
    /// Returns Fail only for a missing or already closed box, before anything is written.
    /// packingCompleteAction runs only when this box finishes packing of a Complete order.
    /// packingBoxCompleteAction runs on every later path that reaches its try block.
    /// </summary>
    public async Task<Models.LegacyOperationResult> CloseShippingBox(int shippingBoxId, string user, Action<PackingComplete> packingCompleteAction, Action<PackingBoxComplete> packingBoxCompleteAction)
    {
        // The includes reach ItemMaster because the history rows, weight and cube sums below read
        // item data from each box item. AsSplitQuery runs each included collection as its own SQL
        // query, which avoids multiplying rows across the joins.
        var sb = (await _db.ShippingBoxes
            .Include(sb => sb.OrderHeader)
            .Include(sb => sb.ShippingBoxItems).ThenInclude(sbi => sbi.OrderDetail).ThenInclude(od => od.ItemMaster)
            .AsSplitQuery()
            .FirstOrDefaultAsync(x => x.Id == shippingBoxId)
            .ConfigureAwait(false));
        if (sb == null) return Models.LegacyOperationResult.Fail("Shipping Box not valid");
        // Guards against closing a box twice, which would otherwise write duplicate history rows
        // and send the triggers again.
        if (sb.Status == ShippingBoxStatus.Complete) return Models.LegacyOperationResult.Fail("Shipping Box already closed. Please refresh ipad.");
        sb.Status = ShippingBoxStatus.Complete;
        sb.User = user;
        // The status change is saved on its own first, so the box stays closed even if a later
        // step throws.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Loaded separately to get the batch name for the history rows; a missing batch gives an
        // empty Batch value.
        var order = await _db.OrderHeaders.Include(oh => oh.Batch).FirstOrDefaultAsync(o => o.Id == sb.OrderHeaderId).ConfigureAwait(false);

        // Iterate over box items and add Shipping Box Content node.
        foreach (var sbi in sb.ShippingBoxItems)
        {
            // sbi.ShippingBox is not in the query's includes; it resolves to the same tracked box
            // through the context's relationship fix-up. For example, a quantity of 3 is stored as
            // Qty1 "3", and a null CustomField5 becomes "".
            var log = new HistoryLog
            {
                OrderNumber = sb.OrderHeader.OrderNumber,
                BoxLabel = sbi.ShippingBox.Label,
                Location1 = null,
                Device = sb.Device,
                Batch = order != null ? order.Batch != null ? order.Batch.Name : "" : "",
                User = sb.User,
                Type = HistoryLogRecordType.PackingBoxComplete,
                ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                Lot = sbi.LotNumber,
                Serial = sbi.SerialNumber,
                Qty1 = sbi.Quantity.ToString(),
                UOM = sbi.UOM.ToUOMString(),
                RecordDateTime = DateTime.UtcNow,
                Attributes = order.ExternalId,
                CustomField1 = sb.OrderHeader.CustomField1,
                CustomField2 = sb.OrderHeader.CustomField2,
                CustomField3 = sb.OrderHeader.CustomField3,
                CustomField4 = sb.OrderHeader.CustomField4,
                CustomField5 = (sb.OrderHeader.CustomField5 != null) ? "" + sb.OrderHeader.CustomField5.Value : ""
            };

            _db.HistoryLogs.Add(log);
        }

        // All item history rows from the loop are saved in one call.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The lock is cleared on the tracked entity here. On the Complete path it is persisted by
        // the SaveChangesAsync below; for other statuses it is saved right away.
        order.OrderLock = false; // Release all batch picking locks.
        if (order.OrderStatus != LegacyOrderStatus.Complete) await _db.SaveChangesAsync().ConfigureAwait(false);

        PackingComplete packingCompleteTrigger = null;

        // Packing completion is checked only for orders whose status is already Complete; other
        // orders just get the lock release.
        if (order.OrderStatus == LegacyOrderStatus.Complete)
        {
            // This save persists the cleared OrderLock for the Complete path.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // Reloading through the same context sees the box closed above as Complete, since that
            // change is already saved and tracked.
            var orderHeader = await _db.OrderHeaders
                .Include(o => o.ShippingBoxes).ThenInclude(s => s.ShippingBoxItems).ThenInclude(sbi => sbi.OrderDetail).ThenInclude(od => od.ItemMaster)
                .Include(o => o.OrderDetails).ThenInclude(od => od.ShippingBoxItems)
                .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
                .AsSplitQuery()
                .FirstOrDefaultAsync(o => o.Id == order.Id)
                .ConfigureAwait(false);

            // For example, if picks total 10 and box items total 10, and every box holding at
            // least one item is Complete, the order counts as packed. A boxed total of 8 fails the
            // check, and so does any non-empty open box. Boxes with no items are ignored in the
            // status check.
            if (orderHeader.OrderDetails.Sum(od => od.ShippingBoxItems.Sum(odp => odp.Quantity)) >= orderHeader.OrderDetails.Sum(od => od.OrderDetailPicks.Sum(odp => odp.Quantity)) && orderHeader.ShippingBoxes.Where(sb => sb.ShippingBoxItems.Count > 0).All(s => s.Status == ShippingBoxStatus.Complete))
            {
                orderHeader.IsPackedOrVerified = true;
                orderHeader.PackedVerifiedDateTime = DateTime.UtcNow;
                await _db.SaveChangesAsync().ConfigureAwait(false);

                var entry = new HistoryLog
                {
                    OrderNumber = orderHeader.OrderNumber,
                    Type = HistoryLogRecordType.PackingComplete,
                    RecordDateTime = DateTime.UtcNow,
                    Device = "CYNOTIA Interface",
                    User = user,
                    CustomField1 = orderHeader.CustomField1,
                    CustomField2 = orderHeader.CustomField2,
                    CustomField3 = orderHeader.CustomField3,
                    CustomField4 = orderHeader.CustomField4,
                    CustomField5 = orderHeader.CustomField5.ToString(),
                    Attributes = orderHeader.ExternalId
                };
                _db.HistoryLogs.Add(entry);
                // This save happens before the payload is built, so the packed flag and history
                // row persist even if the callback later throws. In the payload, PackedShort is
                // true when any detail ordered more than its picks total, such as 5 ordered
                // against picks of 3 and 1.
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // Send Packing Complete trigger.
                packingCompleteTrigger = new PackingComplete
                {
                    OrderNumber = orderHeader.OrderNumber,
                    HostId = orderHeader.ExternalId,
                    SystemDefinedField = orderHeader.SystemDefinedField,
                    PackedShort = orderHeader.OrderDetails.Any(odetail => odetail.Quantity > odetail.OrderDetailPicks.Sum(odp => odp.Quantity)),
                    Host = orderHeader.ECommerceShop,
                    CustomField1 = orderHeader.CustomField1,
                    CustomField2 = orderHeader.CustomField2,
                    CustomField3 = orderHeader.CustomField3,
                    CustomField4 = orderHeader.CustomField4,
                    CustomField5 = orderHeader.CustomField5,
                    Boxes = orderHeader.ShippingBoxes.Select(sb2 => new PackingBoxComplete
                    {
                        OrderNumber = sb2.OrderHeader.OrderNumber,
                        BoxNumber = sb2.BoxNumber,
                        Label = sb2.Label,
                        ShippingLocation = null,
                        User = sb2.User,
                        Device = sb2.Device,
                        HostId = sb2.OrderHeader.ExternalId,
                        Weight = sb2.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
                        Cube = sb2.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
                        Items = sb2.ShippingBoxItems.Select(sbi => new PackingBoxItem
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
                    }).ToList()
                };
            }
        }

        // This call is outside the try block below, so an exception from this callback propagates
        // to the caller. In that case the per-box trigger is not sent, although all database
        // changes are already saved.
        if (packingCompleteTrigger != null) packingCompleteAction(packingCompleteTrigger);

        try
        {
            // Weight and Cube multiply each item's unit value by its box quantity and add the
            // results. For example, 4 units of weight 1.5 plus 2 units of weight 2 give 10.
            var packingBoxCompleteTrigger = new PackingBoxComplete
            {
                OrderNumber = sb.OrderHeader.OrderNumber,
                HostId = sb.OrderHeader.ExternalId,
                BoxNumber = sb.BoxNumber,
                Label = sb.Label,
                ShippingLocation = null,
                Device = "CYNOTIA Interface",
                User = sb.User,
                Weight = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
                Cube = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
                Items = sb.ShippingBoxItems.Select(sbi => new PackingBoxItem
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
            // Any exception from building or sending this payload is caught and logged.
            packingBoxCompleteAction(packingBoxCompleteTrigger);
        }
        catch (Exception ex)
        {
            // Trigger failure should not fail the entire operation.
            _logger.LogError(ex, "Error sending host trigger");
        }

        // Success is returned even when the per-box trigger failed, because that failure only
        // reaches the log.
        return Models.LegacyOperationResult.Success();
    }
}
