/*
 * Validates a device, a user and an entered order number, then builds the packing view for the
 * order found by a case-insensitive order-number match. If that order passes OrderBatchedOnCart,
 * every order in its batch is loaded with shipping, item, cart, pick and box data and parsed into
 * pack-one rows or regular packing rows. Otherwise only that order is loaded and parsed into
 * packing rows. Results are then sorted, and regular packing rows get RowId values.
 * GetPackingOrderLinesAsync simply awaits GetPackingOrderLines.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Handles packing related business logic.
/// </summary>
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Gets the packing orders by fulfillment number asynchronously.
    /// </summary>
    /// <param name="deviceId">The Id of the device.</param>
    /// <param name="userId">The UserId of the user attempting to pack. Required.</param>
    /// <param name="fulfillment">The fulfillment number or order number.</param>
    /// <returns>Packing orders.</returns>
    public async Task<ErrorOr<OldOrderMgmtGetPackingOrders>> GetPackingOrdersByFulfillmentNumberAsync(int deviceId, int userId, string fulfillment)
    {
        // The print station is included so the result can carry its name; a missing device returns
        // NotFound before the user is looked up.
        var device = await _db.Devices
            .AsNoTracking()
            .Include(d => d.PrintStation)
            .FirstOrDefaultAsync(d => d.Id.Equals(deviceId))
            .ConfigureAwait(false);

        if (device == null)
        {
            return Error.NotFound("General.NotFound", "Device not found.");
        }

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        if (user == null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        // The user group is required because its PackOneSettings decide the row type later, so a
        // user without one is rejected here.
        if (user.UserGroup == null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // The blank check runs after the device and user lookups, so those errors are reported
        // before an empty order number.
        if (string.IsNullOrWhiteSpace(fulfillment))
        {
            return Error.Validation("General.Validation", "Order number can't be blank.");
        }

        // Both sides are upper-cased, so the match ignores case: input "ab123" finds order
        // "AB123".
        var upperCaseNumber = fulfillment.ToUpper();

        var foundOrders = new List<OrderHeader>();

        // Nothing is executed here; this shared include set runs later, either filtered by batch
        // or by the found order's Id.
        var finalOrderQuery = _db.OrderHeaders
            .AsNoTracking()
            .Include(oh => oh.CartCompartment)
            .Include(oh => oh.ShippingInfo)
            .Include(oh => oh.ShippingInfo)
                .ThenInclude(si => si.ShippingDocuments)
            .Include(oh => oh.ShippingInfo)
                .ThenInclude(si => si.BoxConfig)
            .Include(oh => oh.OrderDetails)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
                    .ThenInclude(im => im.ItemAliases)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
                    .ThenInclude(im => im.ItemMetadataList)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.CurrentCart)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailPicks)
            .Include(oh => oh.ShippingBoxes)
            .Include(oh => oh.ShippingBoxes)
                .ThenInclude(sb => sb.BoxAttributes);

        // Only the bare header is loaded, which is enough to read BatchId and Id before the full
        // graph is fetched.
        var order = await _db.OrderHeaders
            .AsNoTracking()
            .FirstOrDefaultAsync(oh => oh.OrderNumber.ToUpper() == upperCaseNumber)
            .ConfigureAwait(false);

        if (order == null)
        {
            return Error.NotFound("General.NotFound", $"Could not find order, {upperCaseNumber}.");
        }

        foundOrders.Add(order);

        var batchId = 0;
        var batchNumber = string.Empty;

        var isPackOne = false;
        var packingOrders = new List<OldOrderMgmtPackingOrder>();
        var packOneOrders = new List<PackOneOrder>();

        if (foundOrders.All(OrderBatchedOnCart))
        {
            var batchIds = foundOrders
                .Select(oh => oh.BatchId)
                .Distinct();

            if (batchIds.Any() is false)
            {
                return Error.NotFound("General.NotFound", "Could not locate batch associated with cart/order.");
            }

            if (batchIds.Count() > 1)
            {
                return Error.Conflict("General.Conflict", "Cannot pack a cart/order associated with more than one batch.");
            }

            // A null BatchId becomes 0, which is also the value returned when no batch applies.
            batchId = batchIds.FirstOrDefault() ?? 0;

            // Batch is added to the shared includes because its name and BatchType are read below.
            var orders = await finalOrderQuery.Include(oh => oh.Batch).Where(oh => oh.BatchId == batchId).AsSplitQuery().ToArrayAsync().ConfigureAwait(false);

            // The batch name comes from the first loaded order, or is empty when the batch query
            // returns nothing.
            batchNumber = orders?.FirstOrDefault()?.Batch?.Name ?? string.Empty;

            foreach (var o in orders!)
            {
                // All orders here share one BatchId, so every pass takes the same branch and
                // isPackOne ends with a consistent value.
                if (user.UserGroup.PackOneSettings.EnablePackOneApp && o.Batch is not null && o.Batch.BatchType == BatchType.PackOne)
                {
                    isPackOne = true;

                    packOneOrders.AddRange(ParseOrderIntoPackOneOrders(o));
                }
                else
                {
                    isPackOne = false;

                    packingOrders.AddRange(ParseOrderIntoPackingOrders(o));
                }
            }
        }
        else if (foundOrders.Count == 1)
        {
            var foundOrder = foundOrders.First();

            // The order is reloaded by Id so the full include set is present before parsing.
            var finalOrder = await finalOrderQuery.AsSplitQuery().FirstOrDefaultAsync(oh => oh.Id == foundOrder.Id).ConfigureAwait(false);

            if (finalOrder == null)
            {
                return Error.NotFound("General.NotFound", "Failed to locate order.");
            }

            packingOrders.AddRange(ParseOrderIntoPackingOrders(finalOrder));
        }
        else
        {
            // We have more than one and they are not all in the same batch, which would be a conflict.
            return Error.Failure("General.Failure", "This cart/order has a problem.");
        }

        if (isPackOne)
        {
            // Pack-one rows are sorted by item number, then picked quantity; RowId is not assigned
            // on this path.
            packOneOrders = [.. packOneOrders.OrderBy(p => p.ItemNumber).ThenBy(p => p.PickedQuantity)];
        }
        else
        {
            packingOrders = [.. packingOrders.OrderBy(p => p.CartLabel).ThenBy(p => p.CartCompartment)];

            // RowId follows the sorted position, so three rows get 0, 1 and 2.
            for (var x = 0; x < packingOrders.Count; x++)
            {
                packingOrders[x].RowId = x;
            }
        }

        // IsSingleSku checks Any first because All is true on an empty list; a pack-one result has
        // no packing rows and so reports false.
        return new OldOrderMgmtGetPackingOrders
        {
            BatchId = batchId,
            BatchNumber = batchNumber,
            PrintStationId = device.PrintStationId,
            PrintStationName = device.PrintStation?.Name ?? string.Empty,
            IsSingleSku = packingOrders.Any() && packingOrders.All(o => o.IsSingleSku),
            PackingOrders = packingOrders,
            PackOneOrders = packOneOrders,
        };
    }

    /// <summary>
    /// Gets packing order lines using the supplied data asynchronously.
    /// </summary>
    /// <param name="data">The data required to get the packing order lines.</param>
    /// <returns>Packing order lines.</returns>
    public async Task<ErrorOr<IEnumerable<OldOrderMgmtPackingOrderLine>>> GetPackingOrderLinesAsync(OldOrderMgmtGetPackingOrderLines data)
    {
        // All work is done by GetPackingOrderLines; this method only awaits and returns its
        // result.
        return await GetPackingOrderLines(data).ConfigureAwait(false);
    }
}
