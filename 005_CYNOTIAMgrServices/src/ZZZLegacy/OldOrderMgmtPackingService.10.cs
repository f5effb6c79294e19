using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Cmn.Services.Abst;
using CYNOTIA.Cmn.Services.Models;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Extensions.Abstract.Controllers;
using CYNOTIA.Mgr.Dom.Extensions.Abstract.Views;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.BuiltInTriggers.Shipping.Shared;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Shared;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Encapsulates the business logic behind the <see cref="PackingApi"/> controller.
/// </summary>
/// <inheritdoc cref="IOldOrderMgmtPackingService" />
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
  /// <summary>
  /// Gets a specific shipping box, and all other shipping boxes for the same order.
  /// </summary>
  /// <param name="deviceId">The Device ID.</param>
  /// <param name="shippingBoxId">The Shipping Box ID.</param>
  /// <returns>The returned shipping boxes.</returns>
  public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> GetShippingBoxesAsync(int deviceId, int shippingBoxId)
  {
    var device = await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);
    if (device is null)
    {
      return Error.NotFound("General.NotFound", "Device not found.");
    }

    var shippingBox = await _db.ShippingBoxes
      .Include(sb => sb.OrderHeader)
      .ThenInclude(oh => oh.ShippingBoxes)
      .FirstOrDefaultAsync(shippingBox => shippingBox.Id == shippingBoxId)
      .ConfigureAwait(false);

    if (shippingBox is null)
    {
      return Error.NotFound("General.NotFound", "Shipping Box not valid.");
    }

    // Abandons this device's New boxes for the order, matched on device name without regard to
    // case. The box is then reassigned to the DeviceKey, so the match key and the stored value can
    // differ.
    var shippingBoxesToUpdate = shippingBox.OrderHeader.ShippingBoxes.Where(sb => (sb.Status == ShippingBoxStatus.New) && (sb.Device.ToUpper() == device.Name.ToUpper())).ToArray();
    if (shippingBoxesToUpdate.Any())
    {
      foreach (var sb in shippingBoxesToUpdate)
      {
        sb.Status = ShippingBoxStatus.Abandoned;
      }
    }

    // Reopening happens after the abandon loop, so this box stays New even when it was one of the
    // device's New boxes for the order.
    shippingBox.Status = ShippingBoxStatus.New;
    // Reopening a box clears the order's packed state, so the response below always reports
    // IsPackedComplete as false.
    shippingBox.OrderHeader.IsPackedOrVerified = false;
    shippingBox.OrderHeader.PackedVerifiedDateTime = null;
    shippingBox.Device = device.DeviceKey;
    shippingBox.User = device.LastUserName;

    // The abandoned boxes, the reopened box and the order flags are saved in one call, before the
    // order's boxes are reread.
    await _db.SaveChangesAsync().ConfigureAwait(false);

    // The boxes are read after the save, so the list reflects the abandoned and reopened statuses.
    // A null result becomes an empty list.
    var shippingBoxes = await GetShippingBoxesAsync(shippingBox.OrderHeaderId).ConfigureAwait(false);

    var resp = new OldOrderMgmtPackingGetShippingBoxesResponse()
    {
      IsPackedComplete = shippingBox.OrderHeader.IsPackedOrVerified,
      ShippingBoxes = shippingBoxes ?? new List<OldOrderMgmtPackingShippingBox>(),
    };

    return resp;
  }

  /// <summary>
  /// Gets the order lines that need to be packed by an agent.
  /// </summary>
  /// <param name="data">The input for the operation.</param>
  /// <returns>The details of the operation.</returns>
  public async Task<ErrorOr<List<OldOrderMgmtPackingOrderLine>>> GetPackingOrderLinesAsync(OldOrderMgmtGetPackingOrderLines data)
  {
    var device = await GetDeviceAsync(data.DeviceId).ConfigureAwait(false);
    var order = await _db.OrderHeaders
      .Include(oh => oh.OrderDetails!.Where(od => od.IsActive)).ThenInclude(od => od.ItemMaster).ThenInclude(im => im!.ItemWarehouses.Where(iw => iw.IsActive && iw.WarehouseId == device!.WarehouseId))
      .Include(oh => oh.OrderDetails!.Where(od => od.IsActive)).ThenInclude(od => od.ItemMaster).ThenInclude(im => im!.ItemMetadataList!.Where(im => im.IsActive))
      .Include(oh => oh.OrderDetails!.Where(od => od.IsActive)).ThenInclude(od => od.StorageBin).ThenInclude(sb => sb!.Zone!.SubWarehouse)
      .Include(oh => oh.OrderDetails!.Where(od => od.IsActive)).ThenInclude(od => od.OrderDetailPicks)
      .Include(oh => oh.ShippingLabelGroups)
      .Include(oh => oh.ShippingBoxes!.Where(sb => sb.IsActive)).ThenInclude(sb => sb.ShippingLabels)
      .FirstOrDefaultAsync(oh => oh.Id == data.OrderHeaderId)
      .ConfigureAwait(false);
    if (order is null)
    {
      return Error.NotFound("General.NotFound", $"Order with ID {data.OrderHeaderId} not found.");
    }

    // This is set on the tracked order, but this method never calls SaveChanges.
    order.Device = device.DeviceKey;

    // This bulk update runs in the database at once and bypasses the tracked entities. It is not
    // part of the later SaveChanges, and tracked ShippingBoxes keep their old Device values.
    await _db.ShippingBoxes.Where(sb => sb.OrderHeaderId == data.OrderHeaderId && sb.Status == ShippingBoxStatus.New && sb.Device.ToUpper() == device.Name.ToUpper()).ExecuteUpdateAsync(s => s.SetProperty(x => x.Device, x => device.Name ?? string.Empty)).ConfigureAwait(false);

    // We don't care about stuff that doesn't need to be fulfilled...
    order.OrderDetails = order.OrderDetails!.Where(od => od.AllocatedQuantity != 0);
    // With a blank Line, every allocated line is kept. Otherwise only lines whose LineNumber
    // matches exactly are kept, and an unknown line gives an empty list rather than an error.
    var orderDetails = order.OrderDetails!.Where(od => ((!String.IsNullOrWhiteSpace(data.Line) && (od.LineNumber == data.Line)) || (String.IsNullOrWhiteSpace(data.Line) && (od.LineNumber == od.LineNumber)))).ToArray();
    var orderLines = orderDetails.Select(od => new OldOrderMgmtPackingOrderLine(order, od, device, data));
    return orderLines.ToList();
  }
}
