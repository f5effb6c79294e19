using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Service for working with packages.
/// </summary>
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
  /// <summary>
  /// Gets the order lines of an order that are picked but not yet fully packed.
  /// </summary>
  public async Task<ErrorOr<IEnumerable<OldOrderMgmtPackingOrderLine>>> GetPackingOrderLines(
    OldOrderMgmtGetPackingOrderLines data)
  {
    // -- Get the current device
    var device = await _db.Devices.AsNoTracking().Include(d => d.Location).FirstOrDefaultAsync(
      d => d.Id == data.DeviceId).ConfigureAwait(false);

    // An unknown device ends the call before the user is looked up or anything is packed.
    if (device == null)
    {
      return Error.NotFound(
        description: "Device not found.");
    }

    // --> Call user service to check for automatic packing
    var user = await _userService.GetUserByIdAsync(data.UserId);

    // --> Check if user is not null
    if (user == null)
    {
      // Without a user the group packing settings cannot be read, so auto-packing is never
      // decided.
      return Error.NotFound(description: "User not found.");
    }

    // -->  Extract the user group packing settings
    var userPackingSettings = user.UserGroup?.PackingSettings;

    // --> Check for automatic packing
    if (userPackingSettings is { AutoPackTrigger: AutoPackTriggerType.PickingComplete } && !data.Refresh)
    {
      // --> Build the query for all applicable order details
      var orderDetailsQuery = _db.OrderDetails
        .AsNoTracking()
        .Where(od => od.OrderHeader!.OrderStatus == LegacyOrderStatus.InProcess);

      // --> When a cart is given, only consider the details on that cart
      if (data.CartId != null)
      {
        // Limits auto-packing to lines currently on the given cart; without a cart every line of
        // the order in picking is considered.
        orderDetailsQuery = orderDetailsQuery.Where(od => od.CurrentCartId == data.CartId);
      }

      // --> Execute the query to get all pickable order detail items
      var standardOrderDetails = await orderDetailsQuery
        .Include(od => od.OrderDetailPicks)
        .Include(od => od.ShippingBoxItems)
        .Where(
          od => od.OrderHeaderId == data.OrderId
                && (od.ShippingBoxItems == null
                    || od.ShippingBoxItems.Sum(sbi => sbi.Quantity) <
                    od.OrderDetailPicks.Sum(odp => odp.Quantity)))
        // --> Select the distinct OrderDetailIds of the detail lines found
        .Select(od => od.Id)
        .ToListAsync()
        .ConfigureAwait(false);

      // --> Check if any detail lines were found
      if (standardOrderDetails.Count != 0)
      {
        // --> Call legacy packingService which packs the current picks
        var autoPackOptions = new LegacyBinPackingOptions
        {
          Strategy = BinPackingStrategy.MinimizeBoxCount,
          MaxWeightPerBox = 999,
          PreferFewerBoxTypes = false,
          MinVolumeUtilization = 0
        };

        // Only lines of this order that are in picking and have fewer packed than picked units are
        // passed, so already packed units are not packed a second time.
        var resp = await _legacyPackingService.PackWithOptimalAllocationAsync(
          standardOrderDetails, autoPackOptions);

        // --> Check for error and return error
        if (resp.IsError)
        {
          // A failed auto-pack stops the whole call, so no order lines are returned.
          return Error.Failure(description: "Failed to auto-pack order.");
        }

        // The step that marked the allocation's boxes (resp.Value.ShippingBoxIds) as not in the
        // current transaction is left out: ShippingBox has no IsInCurrentTransaction column here.
      }
    }

    // --> Re-fetch the order to get the latest state
    IQueryable<OrderHeader> orderQuery = _db.OrderHeaders
      .AsNoTracking()
      .Include(oh => oh.ShippingInfo)
      .Include(oh => oh.CartCompartment);

    if (data.CartId != null)
    {
      // With a cart, only that cart's lines are loaded; the later includes of OrderDetails add
      // related data and must keep the same filter or EF Core rejects the query.
      orderQuery = orderQuery.Include(oh => oh.OrderDetails.Where(od =>
        od.CurrentCartId == data.CartId));
    }
    else
    {
      orderQuery = orderQuery.Include(oh => oh.OrderDetails);
    }

    // Split query runs each included collection as its own query, so the many collection includes
    // do not multiply rows in one join.
    var order = await orderQuery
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
      .Include(oh => oh.OrderDetails)
      .ThenInclude(od => od.ShippingBoxItems)
      .Include(oh => oh.ShippingBoxes)
      .Include(oh => oh.ShippingBoxes)
      .ThenInclude(sb => sb.BoxAttributes)
      .AsSplitQuery()
      .FirstOrDefaultAsync(oh
        => oh.Id == data.OrderId)
      .ConfigureAwait(false);

    if (order == null)
    {
      return Error.NotFound(
        description: "Could not find order.");
    }

    // An order with no lines, or none on the given cart, gives an empty list rather than an error.
    if (!order.OrderDetails.Any())
    {
      return Array.Empty<OldOrderMgmtPackingOrderLine>();
    }

    // -- Verify that the caller has a valid cart and that the
    //    order is for that cart compartment
    if (data.CartCompartmentId != null && data.CartCompartmentId !=
      order.CartCompartmentId)
    {
      // A compartment is checked only when the caller sends one; the error text tells an
      // unassigned order apart from one in another compartment.
      return order.CartCompartmentId == null
        ? Error.Conflict(
          description: "Order does not belong to a cart compartment.")
        : Error.Conflict(
          description: "Order belongs to a different cart compartment.");
    }

    // Every line carries this same count of print messages for the order's shipping info.
    var printShippingIdCount = await _db.PrintMessages.AsNoTracking().Where(
      pm => pm.ShippingInfoId == order.ShippingInfoId).CountAsync()
      .ConfigureAwait(false);

    var records = new List<OldOrderMgmtPackingOrderLine>();

    foreach (var line in order.OrderDetails)
    {
      // Picked, packed, weight and cube start at 0 and are filled only when the line has picks or
      // box items.
      var dr = new OldOrderMgmtPackingOrderLine
      {
        Id = line.Id,
        OrderLineId = line.Id,
        OrderId = order.Id,
        OrderNumber = order.OrderNumber,
        LineNumber = line.LineNumber,
        Quantity = line.Quantity,
        PickedQuantity = 0,
        PackedQuantity = 0,
        OrderLineNotes = line.Notes,
        ItemId = line.ItemMasterId,
        ItemNumber = line.ItemMaster?.ItemNumber ?? string.Empty,
        ItemDescription = line.ItemMaster?.ItemDescription ?? string.Empty,
        ItemImageUrl = line.ItemMaster?.ImageUrl ?? string.Empty,
        ItemRequiresLot = line.ItemMaster?.RequireLotNumber ?? false,
        ItemRequiresSerial = line.ItemMaster?.RequireSerialNumber ?? false,
        CartLabel = line.CurrentCart?.Label ?? string.Empty,
        CartCompartment = order.CartCompartment?.CompartmentName ?? string.Empty,
        HasOverflow = line.HasOverflow,
        TotalWeight = 0,
        TotalCube = 0,
        ShippingInfoId = order.ShippingInfoId,
        PrintDocsCount = printShippingIdCount,
        ShippingBoxCount = order.ShippingBoxes.Count(),
        Status = (int)line.Status
      };

      // -- Item aliases
      if (line.ItemMaster != null)
      {
        dr.ItemAliases =
          line.ItemMaster.ItemAliases.Select(s => new FlatItemAlias(s));
      }

      // --> Calculate weight and cube where there are picks
      if (line.OrderDetailPicks.Any())
      {
        var totalPicks = line.OrderDetailPicks.Sum(odp => odp.Quantity);
        dr.PickedQuantity = totalPicks;
        // C# parses this as (totalPicks * ItemWeight) ?? 0, so a missing item master adds 0; the
        // weight is picks times unit weight, e.g. 3 picks of 2.5 gives 7.5.
        dr.TotalWeight += totalPicks * line.ItemMaster?.ItemWeight ?? 0;
        // Same precedence as the weight line: cube is picks times unit cube, or 0 when the item
        // master is missing.
        dr.TotalCube += totalPicks * line.ItemMaster?.ItemCube ?? 0;
      }

      // --> Sets packing status related info
      if (line.ShippingBoxItems.Any())
      {
        // Packed quantity is the sum over all box items of the line, whichever box holds them.
        dr.PackedQuantity = line.ShippingBoxItems.Sum(odp => odp.Quantity);
      }

      // --> Don't add lines that are completely packed
      if (dr.PickedQuantity - dr.PackedQuantity != 0)
      {
        records.Add(dr);
      }
    }

    return records;
  }
}
