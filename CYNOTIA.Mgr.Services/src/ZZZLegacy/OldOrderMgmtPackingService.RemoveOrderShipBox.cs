/*
 * Removes one item from an order's shipping box and returns the order's updated list of boxes. It
 * checks that the device exists, then loads the box item with its order detail, product and picks.
 * If the detail has no current cart, it is put back to its pre-packing state. The item is then
 * deleted, the box weight is recalculated and pack completion is rechecked. Each stage saves on
 * its own, so earlier stages stay saved if a later one fails.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Mediator;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Text.Json;
using LinqKit;

using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> RemoveOrderShipBox(int deviceId, int shippingBoxItemId, Action<Abst.SystemTriggers.Legacy.FulfillmentPackComplete>? packCompleteAction)
    {
        // The device is only checked for existence; a missing id ends the call with NotFound
        // before anything changes.
        Device? device = await _db.Devices.AsNoTracking()
                                          .Include(d => d.Location)
                                          .FirstOrDefaultAsync(d => d.Id == deviceId)
                                          .ConfigureAwait(false);
        if (device == null)
            return Error.NotFound("General.NotFound", "Device not valid");

        // Get the Entities
        var sbi = await _db.ShippingBoxItems.Include(sbi => sbi.ShippingBox)
                                            .Include(sbi => sbi.OrderDetail)
                                            .ThenInclude(od => od.ItemMaster)
                                            .Include(sbi => sbi.OrderDetail)
                                            .ThenInclude(od => od.OrderDetailPicks)
                                            .FirstOrDefaultAsync(sbi => sbi.Id == shippingBoxItemId)
                                            .ConfigureAwait(false);

        if (sbi == null)
            return Error.NotFound("General.NotFound", "Shipping Box Item not found");

        // Kept in a local because the item is deleted below and the later steps need only the
        // order id.
        var orderHeaderId = sbi.OrderDetail.OrderHeaderId;

        // Reset the order detail to it's current state prior to any packing activity
        if (sbi.OrderDetail.CurrentCartId == null)
        {
            // Restores the cart, e.g. previous cart 7 and no current cart become current cart 7
            // and no previous cart.
            sbi.OrderDetail.CurrentCartId = sbi.OrderDetail.PreviousCartId;
            sbi.OrderDetail.PreviousCartId = null;

            // Reset the order detail picks
            foreach (var od in sbi.OrderDetail.OrderDetailPicks)
                od.PackComplete = false;
            sbi.OrderDetail.Status = OrderDetailStatus.InProcess;

            // Saves the reset before the item is deleted, so the two changes are stored
            // separately.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        // Remove the shipping box item from the database
        _db.ShippingBoxItems.Remove(sbi);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Recalculate the weight of the shipping box
        await RecalculateShippingBoxWeightAsync(sbi.ShippingBox).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Check the whether the order is now packed complete
        var orderPackedComplete = await OrderPackedCompleteAsync(orderHeaderId, deviceId, packCompleteAction).ConfigureAwait(false);
        // Short picks are packed only when the recheck reports the order as packed complete; the
        // callback is passed to that check.
        if (orderPackedComplete)
            await PackShortPicksAsync(orderHeaderId).ConfigureAwait(false);

        // Return the set of shipped order boxes
        return await GetShippingBoxesAsync(orderHeaderId).ConfigureAwait(false) ?? [];
    }
}
