using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// [LEGACY] Order header administration operations used by WMS Fusion, legacy web APIs, and controller actions only.
/// </summary>
public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    /// <summary>
    /// Deletes an order header and its details when the order is not locked, not assigned to a batch,
    /// and has no active picks on a device.
    /// </summary>
    /// <param name="orderId">Order header identifier.</param>
    /// <returns>Response object containing the success or error message as well as the success or error code for the operation.</returns>
    public async Task<ILegacyServiceResponse> DeleteOrderAsync(int orderId)
    {
        // Projects only the fields the checks need, with no tracking, so the whole order and its
        // lines are not loaded just to decide whether deletion is allowed.
        var orderDetails = await _db.OrderHeaders.AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => new
            {
                o.OrderLock,
                o.OrderStatus,
                o.BatchId,
                HasActivePick = o.OrderDetails.Any(od => od.PickActive)
            })
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (orderDetails == null)
        {
            return LegacyServiceResponse.Error("An order with the provided ID could not be found.");
        }

        // A locked order is refused only when its status is not Available; a locked order that is
        // still Available passes this check and can be deleted.
        if (orderDetails.OrderLock && orderDetails.OrderStatus != LegacyOrderStatus.Available)
        {
            return LegacyServiceResponse.Error("This order is currently locked and cannot be deleted.");
        }

        // The checks run in a fixed order, so when several apply only the first reason found is
        // reported.
        if (orderDetails.BatchId != null)
        {
            return LegacyServiceResponse.Error("This order is currently on a batch and cannot be deleted.");
        }

        if (orderDetails.HasActivePick)
        {
            return LegacyServiceResponse.Error("This order has a line active on a device and cannot be deleted.");
        }

        var response = await DeleteOrderHeadersCoreAsync([orderId], null, false).ConfigureAwait(false);

        if (response.IsError)
        {
            // Only the first error description is passed back; any further errors from the delete
            // are dropped.
            return LegacyServiceResponse.Error(response.Errors[0].Description);
        }

        return LegacyServiceResponse.Success("Order Deleted.");
    }
}
