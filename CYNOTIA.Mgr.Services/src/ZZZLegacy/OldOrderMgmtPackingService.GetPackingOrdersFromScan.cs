/*
 * Resolves a scanned string to the orders a packing station should work on and returns them as
 * packing rows or PackOne rows, plus batch and print-station details. The device, the user and the
 * user's group are checked first, then the scan text. The text is matched case-insensitively
 * against a cart label, then a batch name, then an order number, and the first match decides. If
 * every found order passes OrderBatchedOnCart, all orders of their one shared batch are reloaded.
 * Otherwise a single order is reloaded on its own. The rows are then sorted.
 */
using ErrorOr;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;
#nullable enable

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Gets a single order, a batch, or an order on a cart ready for packing
    /// </summary>
    public async Task<ErrorOr<OldOrderMgmtGetPackingOrders>> GetPackingOrdersFromScanAsync(int deviceId, int userId, string data)
    {
        // The device is loaded with its print station because the result reports the station's id
        // and name.
        Device? device = await _db.Devices
            .AsNoTracking()
            .Include(d => d.PrintStation)
            .FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

        if (device is null)
        {
            return Error.NotFound("General.NotFound", "Device not found.");
        }
        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        if (user is null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        // The group is needed below, because its PackOneSettings decide how batch orders are
        // parsed.
        if (user.UserGroup is null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // Blank scan text is only rejected after the device and user lookups, so a missing device
        // or user is reported first even when the scan is blank.
        if (string.IsNullOrWhiteSpace(data))
        {
            return Error.Validation("General.Validation", "Scanned data can't be blank.");
        }

        // Each lookup compares this upper-cased text with an upper-cased column, so "cart-7" and
        // "CART-7" match the same label.
        string upper = data.ToUpper();


        List<OrderHeader> foundOrders = [];

        // This only builds a query, and EF Core runs nothing until a branch below executes it. Its
        // includes load the full order graph that the parsing helpers read.
        IIncludableQueryable<OrderHeader, BoxConfig> finalOrderQuery = _db.OrderHeaders.AsNoTracking()
            .Include(oh => oh.CartCompartment)
            .Include(oh => oh.ShippingInfo)
            .Include(oh => oh.OrderDetails)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
                .ThenInclude(im => im!.ItemAliases)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
                .ThenInclude(im => im!.ItemMetadataList)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.CurrentCart)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailPicks)
            .Include(oh => oh.ShippingInfo)
                .ThenInclude(si => si!.ShippingDocuments)
            .Include(oh => oh.ShippingInfo)
                .ThenInclude(si => si!.BoxConfig)
            .Include(oh => oh.ShippingBoxes)
            .Include(oh => oh.ShippingBoxes)
                .ThenInclude(sb => sb.BoxAttributes);

        Batch? foundBatch = await _db.Batches.AsNoTracking().Include(b => b.OrderHeaders).FirstOrDefaultAsync(b => b.Name.ToUpper() == upper).ConfigureAwait(false);
        // Both lookups run for every scan. If a cart label and a batch name are the same text, the
        // cart branch below wins.
        Cart? foundCart = await _db.Carts.AsNoTracking().Include(c => c.CurrentCartOrderDetails).ThenInclude(od => od.OrderHeader).ThenInclude(oh => oh!.CartType)
            .FirstOrDefaultAsync(c => c.Label.ToUpper() == upper).ConfigureAwait(false);

        if (foundCart is not null)
        {
            // A cart can hold several details from one order, so the headers are de-duplicated by
            // Id.
            foundOrders = foundCart.CurrentCartOrderDetails.Select(od => od.OrderHeader!).DistinctBy(oh => oh.Id).ToList();
            if (!foundOrders.Any())
            {
                return Error.NotFound("General.NotFound", "No orders found on cart.");
            }
        }
        else if (foundBatch is not null)
        {
            foundOrders = foundBatch.OrderHeaders.DistinctBy(oh => oh.Id).ToList();
            if (!foundOrders.Any())
            {
                return Error.NotFound("General.NotFound", "No orders found in batch.");
            }
        }
        else
        {
            // This load has no includes. It only identifies the order, and the full graph is
            // reloaded later.
            OrderHeader? oh = await _db.OrderHeaders.AsNoTracking().FirstOrDefaultAsync(oh => oh.OrderNumber.ToUpper() == upper).ConfigureAwait(false);
            if (oh is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find cart, batch, or order, {data}.");
            }

            foundOrders.Add(oh);
        }

        int batchId = 0;
        string batchNumber = "";
        bool isPackOne = false;

        List<OldOrderMgmtPackingOrder> packingOrders = [];
        List<PackOneOrder> packOneOrders = [];
        // Every branch above leaves at least one order in the list here.
        if (foundOrders.All(OrderBatchedOnCart))
        {
            // Distinct keeps a null BatchId as its own value. Orders where some have a batch and
            // some have none give two ids and hit the conflict below.
            IEnumerable<int?> batchIds = foundOrders
                .Select(oh => oh.BatchId)
                .Distinct();

            if (!batchIds.Any())
            {
                return Error.NotFound("General.NotFound", "Could not locate batch associated with cart/order.");
            }
            else if (batchIds.Count() > 1)
            {
                return Error.Conflict("General.Conflict", "Cannot pack a cart/order associated with more than one batch.");
            }
            else
            {
                // If the only id is null, GetValueOrDefault yields 0, and the query then looks for
                // orders with BatchId 0.
                batchId = batchIds.FirstOrDefault()!.GetValueOrDefault();

                // AsSplitQuery loads each included collection with a separate SQL query rather
                // than one large join.
                OrderHeader[] batchOrders = await finalOrderQuery
                    .Include(oh => oh.Batch)
                    .Where(oh => oh.BatchId == batchId)
                    .AsSplitQuery()
                    .ToArrayAsync().ConfigureAwait(false);

                // The batch name is empty when the batch has no orders or the first order's Batch
                // did not load.
                batchNumber = batchOrders
                    .FirstOrDefault()
                    ?.Batch?.Name ?? string.Empty;

                foreach (OrderHeader order in batchOrders)
                {
                    // The flag is reassigned for every order, so the last order in the loop
                    // decides which list is sorted below. Orders in one batch share a BatchType,
                    // so they normally agree.
                    if (user.UserGroup.PackOneSettings.EnablePackOneApp
                        && order.Batch is not null && order.Batch.BatchType == BatchType.PackOne)
                    {
                        // only parse PackOne orders if setting is enabled
                        isPackOne = true;
                        packOneOrders.AddRange(ParseOrderIntoPackOneOrders(order));
                    }
                    else
                    {
                        isPackOne = false;
                        packingOrders.AddRange(ParseOrderIntoPackingOrders(order));
                    }
                }
            }
        }
        else if (foundOrders.Count == 1)
        {
            OrderHeader foundOrder = foundOrders.First();
            // The order is reloaded by Id with the full include graph, since the earlier lookup
            // loaded no related data.
            OrderHeader? fullOrder = await finalOrderQuery.AsSplitQuery().FirstOrDefaultAsync(oh => oh.Id == foundOrder.Id).ConfigureAwait(false);
            if (fullOrder is null)
            {
                return Error.NotFound("General.NotFound", "Failed to locate order.");
            }

            packingOrders.AddRange(ParseOrderIntoPackingOrders(fullOrder));
        }
        else
        {
            // This is reached when several orders were found and at least one does not pass
            // OrderBatchedOnCart.
            return Error.Failure("General.Failure", "This cart/order has a problem.");
        }

        if (isPackOne)
        {
            packOneOrders = packOneOrders
                    .OrderBy(p => p.ItemNumber)
                    .ThenBy(p => p.PickedQuantity)
                    .ToList();
                    
        }
        else
        {
            // Rows are sorted by cart label, then by compartment. RowId is then numbered 0, 1, 2
            // and so on in that sorted order.
            packingOrders = packingOrders
            .OrderBy(p => p.CartLabel)
            .ThenBy(p => p.CartCompartment)
            .ToList();

            for (int i = 0; i < packingOrders.Count; i++)
            {
                packingOrders[i].RowId = i;
            }
        }
        
        // IsSingleSku is false when there are no packing rows, as in a PackOne-only result.
        // PrintStationName is empty when the device has no station.
        return new OldOrderMgmtGetPackingOrders
        {
            BatchId = batchId,
            BatchNumber = batchNumber,
            PrintStationId = device.PrintStationId,
            PrintStationName = device.PrintStation?.Name ?? string.Empty,
            IsSingleSku = packingOrders.Any() && packingOrders.All(o => o.IsSingleSku),
            PackingOrders = packingOrders,
            PackOneOrders = packOneOrders
        };
    }
}
