/*
 * Claims one shipping box for a packing device. It releases that device's other in-process boxes
 * on the same order, marks the chosen box in process under the device and its last user, and
 * clears the order's packed state. Release and claim are stored together in one SaveChangesAsync
 * call, and the order's boxes are then returned through the order-level overload.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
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
    // The device is only read, so it is loaded without tracking, while the shipping box below is
    // tracked so that its edits are saved.
    var device = await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);
    if (device is null)
    {
      return Error.NotFound("General.NotFound", "Device not found.");
    }

    // Sibling boxes are loaded through the order header so they can be released in the same save.
    var shippingBox = await _db.ShippingBoxes
      .Include(sb => sb.OrderHeader)
      .ThenInclude(oh => oh.ShippingBoxes)
      .FirstOrDefaultAsync(shippingBox => shippingBox.Id == shippingBoxId)
      .ConfigureAwait(false);

    if (shippingBox is null)
    {
      return Error.NotFound("General.NotFound", "Shipping Box not valid.");
    }

    // Device matching ignores case, so a box holding "pack1" matches a device named "PACK1". The
    // requested box may itself match, in which case it is set back to InProcess below.
    var shippingBoxesToUpdate = shippingBox.OrderHeader.ShippingBoxes.Where(sb => (sb.Status == ShippingBoxStatus.InProcess) && (sb.Device.ToUpper() == device.Name.ToUpper())).ToArray();
    if (shippingBoxesToUpdate.Any())
    {
      foreach (var sb in shippingBoxesToUpdate)
      {
        sb.Status = ShippingBoxStatus.Available;
      }
    }

    shippingBox.Status = ShippingBoxStatus.InProcess;
    // Claiming a box reopens the order, undoing any earlier packed or verified state.
    shippingBox.OrderHeader.IsPackedOrVerified = false;
    shippingBox.OrderHeader.PackedVerifiedDateTime = null;
    shippingBox.Device = device.DeviceKey;
    shippingBox.User = device.LastUserName;

    await _db.SaveChangesAsync().ConfigureAwait(false);

    var shippingBoxes = await GetShippingBoxesAsync(shippingBox.OrderHeaderId).ConfigureAwait(false);

    var resp = new OldOrderMgmtPackingGetShippingBoxesResponse()
    {
      IsPackedComplete = shippingBox.OrderHeader.IsPackedOrVerified,
      ShippingBoxes = shippingBoxes ?? new List<OldOrderMgmtPackingShippingBox>(),
    };

    return resp;
  }
}
