/*
 * Handles three packing-station actions on orders and their shipping boxes: recording a reported
 * pick problem for an order line, deleting a shipping box, and switching a box to a different box
 * configuration, plus a read-only box listing. Each action checks its inputs one at a time and
 * returns the first failure as an ErrorOr error. The two mutating order actions then follow the
 * same sequence: save changes, ask OrderPackedCompleteAsync whether the order is now complete, run
 * PackShortPicksAsync only when it is, and return the order's current boxes with that flag.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Orders;
using CYNOTIA.Mgr.Services.Packing;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
    {
        /// <summary>
        /// Returns a Failure error when no pick on the line has a quantity equal to
        /// data.PickedQuantity, even though every lookup before that succeeded.
        /// </summary>
        public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> RecordPackingProblemPickAsync(
            CYNOTIA.Mgr.Services.Packing.Models.RecordPackingProblemPick data, Action<FulfillmentPackComplete> packCompleteAction)
        {
            // The device is loaded without tracking because only its name is read, for the history
            // record.
            var device = await _db.Devices
                .Include(d => d.Location)
                .AsNoTracking()
                .FirstOrDefaultAsync(d => d.Id == data.DeviceId).ConfigureAwait(false);

            if (device == null)
            {
                return Error.NotFound(description: "Device not found.");
            }

            // PackingSettings is loaded through the user group because it decides whether the
            // matched pick's quantity is reduced.
            var user = await _db.Users
                .Include(u => u.UserGroup)
                .ThenInclude(ug => ug.PackingSettings)
                .AsNoTracking()
                .FirstOrDefaultAsync(u => u.Id == data.UserId).ConfigureAwait(false);

            if (user == null)
            {
                return Error.NotFound(description: "User not found.");
            }

            if (user.UserGroup == null)
            {
                return Error.Validation(description: "User not assigned a User Group.");
            }

            if (device == null)
            {
                return Error.NotFound(description: "Device not found.");
            }

            // This query is tracked, so changes to the included picks are written by
            // SaveChangesAsync.
            var orderDetail = await _db.OrderDetails
                .Include(od => od.ItemMaster)
                .Include(od => od.OrderDetailPicks)
                .Include(od => od.CurrentCart)
                .Include(od => od.OrderHeader)
                .ThenInclude(oh => oh.Batch)
                .Include(od => od.OrderHeader)
                .ThenInclude(oh => oh.Area)
                .FirstOrDefaultAsync(od => od.Id == data.LineId).ConfigureAwait(false);

            if (orderDetail == null)
            {
                return Error.NotFound(description: "Order line not found.");
            }

            var reasonCode = await _db.ReasonCodes
                .FirstOrDefaultAsync(r => r.Id == data.ReasonCodeId).ConfigureAwait(false);

            if (reasonCode == null)
            {
                return Error.NotFound(description: "Reason code not found.");
            }

            if (orderDetail != null)
            {
                // The pick is matched by its quantity, not by an id, so when several picks share
                // that quantity, the first one in the loaded collection is used.
                var orderDetailPick = orderDetail.OrderDetailPicks.FirstOrDefault(odp => odp.Quantity == data.PickedQuantity);

                if (orderDetailPick != null)
                {
                    //Update picked quantity if allow short pick
                    if (user.UserGroup.PackingSettings != null && user.UserGroup.PackingSettings.AllowShortPacking)
                    {
                        // Example: a pick of 5 with a reported quantity of 2 becomes 3, and a
                        // reported quantity of 7 becomes 0 rather than a negative number.
                        var currentQuantity = orderDetailPick.Quantity;
                        orderDetailPick.Quantity = currentQuantity - data.Quantity >= 0 ? currentQuantity - data.Quantity : 0; // update pick quantity to match packed quantity
                        // The reduced quantity is saved on its own before the history record is
                        // added. When short packing is off or PackingSettings is null, the pick
                        // keeps its quantity, but the history record is still written.
                        await _db.SaveChangesAsync().ConfigureAwait(false);
                    }

                    //Add history record.
                    _db.HistoryLogs.Add(new HistoryLog
                    {
                        Type = HistoryLogRecordType.ReportedPickError,
                        OrderNumber = orderDetail.OrderHeader.OrderNumber,
                        Batch = orderDetail.OrderHeader.Batch?.Name ?? string.Empty,
                        CartLabel = orderDetail.CurrentCart?.Label ?? string.Empty,
                        Device = device.Name,
                        User = user.UserName,
                        ItemNumber = orderDetail.ItemMaster.ItemNumber,
                        ItemDescription = orderDetail.ItemMaster.ItemDescription,
                        RecordDateTime = DateTime.UtcNow,
                        Qty1 = data.Quantity.ToString(),
                        Area1 = orderDetail.OrderHeader.Area?.Name ?? string.Empty,
                        ReasonCode = reasonCode?.Code ?? string.Empty,
                        Notes = data.Notes
                    });
                    // The history record has to be saved before the completion check so that the
                    // check sees the committed state.
                    await _db.SaveChangesAsync().ConfigureAwait(false);

                    // packCompleteAction is passed through unchanged, so any completion
                    // notification is left to OrderPackedCompleteAsync.
                    var isPackedComplete = await OrderPackedCompleteAsync(orderDetail.OrderHeaderId, data.DeviceId, packCompleteAction).ConfigureAwait(false);

                    if (isPackedComplete)
                    {
                        // Short picks are handled only once the order counts as complete.
                        await PackShortPicksAsync(orderDetail.OrderHeaderId).ConfigureAwait(false);
                    }

                    var shippingBoxes = await GetShippingBoxesAsync(orderDetail.OrderHeaderId).ConfigureAwait(false);

                    // A null box list from GetShippingBoxesAsync becomes an empty list, so callers
                    // always receive a list.
                    return new OldOrderMgmtPackingGetShippingBoxesResponse
                    {
                        IsPackedComplete = isPackedComplete,
                        ShippingBoxes = shippingBoxes ?? new(),
                    };
                }
            }

            return Error.Failure(description: "Failed to submit report");
        }

        /// <summary>
        /// Reports the order's stored IsPackedOrVerified flag without running the completion check
        /// again, so nothing is changed.
        /// </summary>
        public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> GetShippingBoxesForOrderAsync(int orderId)
        {
            var order = await _db.OrderHeaders
                .AsNoTracking()
                .FirstOrDefaultAsync(oh => oh.Id == orderId).ConfigureAwait(false);

            if (order == null)
            {
                return Error.NotFound(description: "Order not found.");
            }

            var shippingBoxes = await GetShippingBoxesAsync(orderId).ConfigureAwait(false);

            return new OldOrderMgmtPackingGetShippingBoxesResponse
            {
                IsPackedComplete = order.IsPackedOrVerified, 
                ShippingBoxes = shippingBoxes ?? new()
            };
        }

        /// <summary>
        /// Undoes a box: the order is marked not packed, the box's items go back to picking, the
        /// box is removed, and the order's completion is then checked again.
        /// </summary>
        public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> DeleteShippingBoxAsync(int shippingBoxId, int deviceId, Action<FulfillmentPackComplete> packCompleteAction)
        {
            var device = await _db.Devices
                .Include(d => d.Location)
                .AsNoTracking()
                .FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

            if (device == null)
            {
                return Error.NotFound(description: "Device not found.");
            }

            // Tracked and loaded with items, their order lines and picks, and the order header,
            // because all of them are changed before the single save.
            var shippingBox = await _db.ShippingBoxes
                .Include(sb => sb.ShippingBoxItems)
                .ThenInclude(sbi => sbi.OrderDetail)
                .ThenInclude(od => od.OrderDetailPicks)
                .Include(sb => sb.OrderHeader)
                .ThenInclude(oh => oh.ShippingBoxes)
                .FirstOrDefaultAsync(b => b.Id == shippingBoxId).ConfigureAwait(false);

            if (shippingBox == null)
            {
                return Error.NotFound(description: "Shipping box not valid.");
            }

            // Removing a box means the order can no longer be treated as packed until the
            // completion check below sets it again.
            shippingBox.OrderHeader.IsPackedOrVerified = false;

            //Move items back to the pick cart
            var itemsToPutBackInCart = shippingBox.ShippingBoxItems.ToArray(); //Copy items so we don't have a problem removing them from the collection while iterating over it
            foreach (var item in itemsToPutBackInCart)
            {
                // Every item's line goes back to InProcess, including lines that still have a
                // current cart.
                item.OrderDetail.Status = OrderDetailStatus.InProcess;

                // Only lines with no current cart are moved back to their previous cart and have
                // their picks reset. A line that still has a cart keeps its cart and its pick
                // flags.
                if (!item.OrderDetail.CurrentCartId.HasValue) // Item was not in a cart. Put it back in the picking cart
                {
                    // When PreviousCartId is also null, the line ends up with no cart at all.
                    item.OrderDetail.CurrentCartId = item.OrderDetail.PreviousCartId;
                    item.OrderDetail.PreviousCartId = null;

                    foreach (var orderDetailPick in item.OrderDetail.OrderDetailPicks)
                    {
                        // Clearing PackComplete lets these picks be packed again into another box.
                        orderDetailPick.PackComplete = false;
                    }
                    
                    item.OrderDetail.Status = OrderDetailStatus.InProcess;
                }
            }

            // The order id is read before the box is removed, because the later calls need it.
            var orderHeaderId = shippingBox.OrderHeaderId;
            _db.ShippingBoxes.Remove(shippingBox);
            // One save commits the line changes, the order flag and the box removal together.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            var isPackedComplete = await OrderPackedCompleteAsync(orderHeaderId, deviceId, packCompleteAction).ConfigureAwait(false);

            if (isPackedComplete)
            {
                await PackShortPicksAsync(orderHeaderId).ConfigureAwait(false);
            }

            var shippingBoxes = await GetShippingBoxesAsync(orderHeaderId).ConfigureAwait(false);

            return new OldOrderMgmtPackingGetShippingBoxesResponse
            {
                IsPackedComplete = isPackedComplete,
                ShippingBoxes = shippingBoxes ?? new()
            };
        }

        /// <summary>
        /// Returns the order's box list rather than a response object, so no completion flag is
        /// included.
        /// </summary>
        public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> UpdateShippingBoxConfigAsync(OldOrderMgmtUpdateShippingBoxConfigData data)
        {
            // BoxAttributes is included and the box is tracked, because its dimensions and
            // configuration may be overwritten.
            var shippingBox =
                await _db.ShippingBoxes
                    .Include(sb => sb.BoxAttributes)
                    .FirstOrDefaultAsync(sb => sb.Id == data.ShippingBoxId).ConfigureAwait(false);

            if (shippingBox == null)
            {
                return Error.NotFound("General.NotFound", "Shipping box not found");
            }

            var boxConfig = await _db.BoxConfigs
                .AsNoTracking()
                .FirstOrDefaultAsync(bc => bc.Id == data.BoxConfigId).ConfigureAwait(false);

            if (boxConfig == null)
            {
                return Error.NotFound("General.NotFound", "Box config not found");
            }

            // Choosing the configuration the box already has changes nothing and saves nothing;
            // the current boxes are still returned.
            if (shippingBox.BoxAttributesId != boxConfig.Id)
            {
                //Update dimensions
                shippingBox.Length = boxConfig.Length;
                // The dimensions are copied from the configuration, so a later change to that
                // configuration does not alter this box.
                shippingBox.Width = boxConfig.Width;
                shippingBox.Height = boxConfig.Height;
                shippingBox.BoxAttributes = boxConfig;
                // The foreign key is set together with the navigation so that both point to the
                // same configuration.
                shippingBox.BoxAttributesId = boxConfig.Id;

                // The box weight can vary depending on the packaging weight in the box config.
                await RecalculateShippingBoxWeightAsync(shippingBox).ConfigureAwait(false);
                // This save covers the new dimensions, the configuration link and whatever the
                // weight recalculation changed.
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            // The list is rebuilt for the whole order, not only for the changed box.
            var boxes = await GetShippingBoxesAsync(shippingBox.OrderHeaderId).ConfigureAwait(false);

            // A null list is turned into an empty one, as in the other methods.
            return boxes ?? new List<OldOrderMgmtPackingShippingBox>();
        }
    }
}
