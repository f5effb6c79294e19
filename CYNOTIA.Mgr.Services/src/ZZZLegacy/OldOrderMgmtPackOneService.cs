/*
 * Reads every order in a batch, together with its shipping, item, cart and box data, in one
 * no-tracking query on _db. Each order header is expanded into pack-one orders by
 * ParseOrderIntoPackOneOrders, and the combined list is sorted. A batch with no orders returns a
 * NotFound error instead of an empty list.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;
using System.Linq.Expressions;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use PackOneService instead. This class will be removed after all clients are migrated to the new order management functionality.")]
public partial class OldOrderMgmtPackOneService : IOldOrderMgmtPackOneService
{
    public async Task<ErrorOr<IEnumerable<PackOneOrder>>> GetPackOneOrders(int batchId)
    {
        var ret = new List<PackOneOrder>();

        // Repeating Include on the same navigation starts each separate ThenInclude chain from the
        // order header, so every nested collection listed here is loaded.
        var orderHeader = await _db.OrderHeaders.AsNoTracking()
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
            .ThenInclude(sb => sb.BoxAttributes)
            .Where(o => o.BatchId == batchId)
            .ToListAsync()
            .ConfigureAwait(false);

        // A batch id that matches no headers ends here as General.NotFound, so callers never get
        // an empty success result.
        if (orderHeader.Any())
        {
            foreach (var oh in orderHeader)
            {
                ret.AddRange(ParseOrderIntoPackOneOrders(oh));
            }

            // The sort runs over all headers together, so rows for one order number stay adjacent,
            // ordered by cart compartment id.
            ret = ret.OrderBy(po => po.OrderNumber)
                .ThenBy(po => po.CartCompartmentId)
                .ToList();
            return ret;
        }

        return Error.NotFound("General.NotFound", "No orders found.");
    }
}
