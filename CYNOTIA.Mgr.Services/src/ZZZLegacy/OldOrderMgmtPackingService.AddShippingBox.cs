using System.Linq.Expressions;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    #region AddShippingBox
    /// <summary>
    /// Creates a shipping box and assigns it to the specified order.
    /// </summary>
    /// <remarks>If the device specified in the data parameter is not found, the returned result will contain
    /// a not-found error. If the specified order does not exist, the result will reflect
    /// the error state. The returned list typically contains at least one shipping box,
    /// representing the newly created box for the order.</remarks>
    /// <param name="data">An object containing information about the shipping box to create, including the order identifier and device
    /// identifier. Cannot be null.</param>
    /// <param name="boxAddedAction">An optional action to invoke when a packing box is successfully added to the order. If not specified, no action
    /// is taken upon box creation.</param>
    /// <returns>An ErrorOr object containing a list of shipping boxes associated with the order, or error information if the
    /// operation fails.</returns>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> AddShippingBox(OldOrderMgmtCreateShippingBoxData data, Action<PackingBoxAdded>? boxAddedAction = null!)
    {
        // Loaded without tracking because it is only read; Location is included so the event can
        // carry the shipping location name.
        var device = await _db.Devices
            .AsNoTracking()
            .Include(d => d.Location)
            .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
            .ConfigureAwait(false);
        
        // The device is checked before the order, so when both are missing the caller gets the
        // device error.
        if (device == null)
        {
            return Error.NotFound("General.NotFound", "Device not found.");
        }

        // Also read-only; ShippingInfo is included for the box type choice below.
        var orderHeader = await _db.OrderHeaders
            .AsNoTracking()
            .Include(oh => oh.ShippingBoxes)
            .Include(oh => oh.ShippingInfo)
            .FirstOrDefaultAsync(oh => oh.Id == data.OrderId)
            .ConfigureAwait(false);
        
        if (orderHeader == null)
        {
            return Error.NotFound("General.NotFound", "Order not found.");
        }

        var op = new OldOrderMgmtCreatePackingBox
        {
            OrderId = orderHeader!.Id,
            DeviceId = data.DeviceId,
            LpnString = data.Lpn
        };

        // A box type configured on the order's shipping info always wins; the requested
        // BoxConfigId is used only when the order has no shipping info or its BoxConfigId is null.
        if (orderHeader.ShippingInfo?.BoxConfigId != null)
        {
            op.BoxConfigId = orderHeader.ShippingInfo.BoxConfigId;
        }
        else
        {
            op.BoxConfigId = data.BoxConfigId;
        }

        var result = await AutoCreatePackingBoxAsync(op)
            .ConfigureAwait(false);

        if (result.IsError)
        {
            return result.Errors;
        }

        // trigger event for box added
        var packingBoxAdded = new PackingBoxAdded
        {
            OrderNumber = orderHeader.OrderNumber,
            BoxNumber = result.Value.BoxNumber,
            Label = result.Value.Label,
            Device = result.Value.Device,
            User = result.Value.User,
            ShippingLocation = device?.Location?.Name
        };

        // The history row and anything AutoCreatePackingBoxAsync left tracked are persisted by
        // this single SaveChangesAsync, so the log entry is written only when box creation
        // succeeded.
        _db.HistoryLogs.Add(new Dom.Entities.HistoryLog
        {
            OrderNumber = orderHeader.OrderNumber,
            BoxLabel = result.Value.Label,
            Device = result.Value.Device,
            User = result.Value.User,
            Type = Dom.Entities.Enums.HistoryLogRecordType.PackingBoxAdded,
            RecordDateTime = DateTime.UtcNow,
            CustomField1 = orderHeader.CustomField1,
            CustomField2 = orderHeader.CustomField2,
            CustomField3 = orderHeader.CustomField3,
            CustomField4 = orderHeader.CustomField4,
            CustomField5 = orderHeader.CustomField5?.ToString() ?? ""
        });

        await _db.SaveChangesAsync().ConfigureAwait(false);
        
        // The callback runs only after the save completes, so listeners never see a box whose
        // history entry failed to persist. An exception thrown here escapes after the data is
        // already committed.
        boxAddedAction?.Invoke(packingBoxAdded);
        
        var shippingBoxes = await GetShippingBoxesAsync(data.OrderId).ConfigureAwait(false);

        // A null result from GetShippingBoxesAsync becomes an empty list, so callers never receive
        // null on success.
        return shippingBoxes ?? [];
    }
    #endregion
}
