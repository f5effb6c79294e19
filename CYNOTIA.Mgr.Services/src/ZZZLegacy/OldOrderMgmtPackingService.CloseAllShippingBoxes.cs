/*
 * Closes every shipping box of an order that is not yet complete, reporting each through the
 * optional completion callback and writing a history record for it. It then checks whether picked
 * quantity is still unpacked; if so, and settings allow, it auto-creates a first packing box for
 * an order that has none. Finally it asks whether the order counts as packed complete, packs short
 * picks when it does, and returns the order's current boxes with that flag. A missing device or
 * order returns NotFound before anything is changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    public partial class OldOrderMgmtPackingService
    : IOldOrderMgmtPackingService
    {
        public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> CloseAllShippingBoxes(
            OldOrderMgmtCloseAllShippingBoxesData data,
            Action<PackingBoxComplete>? boxCompleteAction,
            Action<PackingBoxAdded>? boxAddedAction,
            Action<FulfillmentPackComplete>? packCompleteAction)
        {
            // Read without tracking because the device is never modified here; its Location is
            // included so the location name can go into the box events.
            var device = await _db.Devices
                .AsNoTracking()
                .Include(d => d.Location)
                .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
                .ConfigureAwait(continueOnCapturedContext: false);
            if (device == null)
            {
                return Error.NotFound(
                    code: "General.NotFound",
                    description: "Device not found"
                    );
            }

            // Loaded with tracking so that the status and user set on each box below are written
            // by SaveChangesAsync. Split query keeps the several collection includes from
            // multiplying rows in a single join. ItemMaster is included because the weight, cube
            // and item number below read it.
            var order = await _db.OrderHeaders
                .AsSplitQuery()
                .Include(oh => oh.OrderDetails)
                    .ThenInclude(od => od.ItemMaster)
                .Include(oh => oh.OrderDetails)
                    .ThenInclude(od => od.OrderDetailPicks)
                .Include(oh => oh.OrderDetails)
                    .ThenInclude(od => od.OrderDetailLotSerials)
                .Include(oh => oh.ShippingBoxes!)
                    .ThenInclude(sb => sb.BoxAttributes)
                .Include(oh => oh.ShippingBoxes!)
                    .ThenInclude(sb => sb.ShippingBoxItems)
                .Include(oh => oh.ShippingInfo)
                .FirstOrDefaultAsync(oh => oh.Id == data.OrderId)
                .ConfigureAwait(continueOnCapturedContext: false);
            if (order == null)
            {
                return Error.NotFound(
                    code: "General.NotFound",
                    description: "Order not found"
                    );
            }

            // Net unpacked quantity across all lines. For example, a line picked 10 and packed 6
            // adds 4, and a line picked 2 and packed 5 adds -3, giving 1. Over-packed lines
            // therefore offset under-packed ones.
            var totalRemainingQuantity = 0;
            foreach (var od in order.OrderDetails)
            {
                var pickedQuantity = od.OrderDetailPicks.Sum(odp => odp.Quantity);
                var packedQuantity = od.ShippingBoxItems.Sum(sbi => sbi.Quantity);
                totalRemainingQuantity += pickedQuantity - packedQuantity;
            }

            // A negative net total is clamped to zero, so it behaves like "nothing left to pack".
            totalRemainingQuantity = totalRemainingQuantity <= 0 ? 0 : totalRemainingQuantity;

            // Close all shipping boxes of the order that are not yet complete.
            foreach (var sb in order.ShippingBoxes!)
            {
                // Boxes already Complete are skipped, so calling this again emits no second
                // completion event or log for them.
                if (sb.Status != ShippingBoxStatus.Complete)
                {
                    sb.Status = ShippingBoxStatus.Complete;
                    // The box user is overwritten with the device's last user name, which then
                    // feeds both the event and the history log.
                    sb.User = device.LastUserName;

                    // Weight and Cube are summed as item weight or cube times quantity. For
                    // example, two lines of weight 1.5 with quantity 2 each give 6.0. BoxWeight
                    // separately carries the box's own stored weight.
                    var boxComplete = new PackingBoxComplete()
                    {
                        OrderNumber = sb.OrderHeader.OrderNumber,
                        HostId = sb.OrderHeader.ExternalId ?? string.Empty,
                        BoxNumber = sb.BoxNumber,
                        Label = sb.Label ?? string.Empty,
                        ShippingLocation = device.Location?.Name ?? string.Empty,
                        Device = device.Name,
                        User = sb.User ?? string.Empty,
                        Weight = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemWeight * sbi.Quantity),
                        Cube = sb.ShippingBoxItems.Sum(sbi => sbi.OrderDetail.ItemMaster.ItemCube * sbi.Quantity),
                        BoxCode = sb.BoxAttributes?.BoxCode ?? string.Empty,
                        BoxInfo = new BoxInfo()
                        {
                            Height = sb.BoxAttributes?.Height,
                            Length = sb.BoxAttributes?.Length,
                            Width = sb.BoxAttributes?.Width,
                            BoxWeight = sb.BoxAttributes?.BoxWeight
                        },
                        BoxWeight = sb.Weight,
                        Items = sb.ShippingBoxItems.Select(sbi => new PackingBoxItem()
                        {
                            HostId = sbi.OrderDetail.HostId ?? string.Empty,
                            LineNumber = sbi.OrderDetail.LineNumber,
                            ItemNumber = sbi.OrderDetail.ItemMaster.ItemNumber,
                            LotNumber = sbi.LotNumber ?? string.Empty,
                            SerialNumber = sbi.SerialNumber ?? string.Empty,
                            Quantity = sbi.Quantity,
                            UOM = sbi.UOM,
                            BundleNumber = sbi.OrderDetail?.BundleNumber ?? string.Empty
                        }).ToList()
                    };
                    // The callback fires before the history log is added and saved, so the event
                    // has already been raised if the save fails.
                    boxCompleteAction?.Invoke(boxComplete);

                    // Dimensions come from the box itself, not its BoxAttributes, and use two
                    // decimals. For example, 12 by 8.5 by 4 gives "12.00x8.50x4.00".
                    var attributes = $"{sb.Length:0.00}x{sb.Width:0.00}x{sb.Height:0.00}";
                    // Device here is the box's stored device. The completion event above uses the
                    // current device's name instead.
                    _db.HistoryLogs.Add(new HistoryLog()
                    {
                        OrderNumber = order.OrderNumber,
                        BoxLabel = sb.Label,
                        Device = sb.Device,
                        User = sb.User,
                        Type = HistoryLogRecordType.PackingBoxComplete,
                        RecordDateTime = DateTime.UtcNow,
                        Attributes = attributes,
                        Notes = sb.BoxAttributes?.BoxCode ?? string.Empty,
                        CustomField1 = order.CustomField1,
                        CustomField2 = order.CustomField2,
                        CustomField3 = order.CustomField3,
                        CustomField4 = order.CustomField4,
                        CustomField5 = order.CustomField5?.ToString() ?? string.Empty
                    });

                    // Saving inside the loop commits each box's status change together with its
                    // own history log, one box at a time.
                    await _db.SaveChangesAsync()
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }

            // Auto-creation is only considered while picked quantity remains unpacked.
            if (totalRemainingQuantity > 0)
            {
                // Auto apply shipping options based on settings.
                var appSettings = await _appSettingsService.GetSettingsAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                // A box is created only when the setting is on and the order has no boxes at all.
                // An order with even one box, complete or not, gets none.
                if (appSettings.CreateShippingLPN &&
                    (order.ShippingBoxes == null || !order.ShippingBoxes.Any()))
                {
                    var shippingBox = new OldOrderMgmtCreatePackingBox()
                    {
                        OrderId = order.Id,
                        DeviceId = data.DeviceId
                    };
                    // The box configuration from the order's shipping info is carried over when
                    // one is set; otherwise the creation call gets none.
                    if (order.ShippingInfo?.BoxConfigId != null)
                    {
                        shippingBox.BoxConfigId = order.ShippingInfo!.BoxConfigId;
                    }

                    var newShippingBox = await AutoCreatePackingBoxAsync(shippingBox)
                        .ConfigureAwait(continueOnCapturedContext: false);
                    if (newShippingBox.IsError)
                    {
                        // Returning here skips the pack-complete check and short-pick packing. The
                        // boxes closed above stay saved.
                        return (ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>)newShippingBox.Errors;
                    }
                    // Box number, label, device and user are taken from what auto-creation
                    // returned, while the location still comes from the requesting device.
                    var boxAdded = new PackingBoxAdded()
                    {
                        OrderNumber = order.OrderNumber,
                        BoxNumber = newShippingBox.Value.BoxNumber,
                        Label = newShippingBox.Value.Label ?? string.Empty,
                        Device = newShippingBox.Value.Device ?? string.Empty,
                        User = newShippingBox.Value.User ?? string.Empty,
                        ShippingLocation = device.Location?.Name ?? string.Empty
                    };

                    _db.HistoryLogs.Add(new()
                    {
                        OrderNumber = order.OrderNumber,
                        BoxLabel = newShippingBox.Value.Label,
                        Device = newShippingBox.Value.Device,
                        User = newShippingBox.Value.User,
                        Type = HistoryLogRecordType.PackingBoxAdded,
                        RecordDateTime = DateTime.UtcNow,
                        CustomField1 = order.CustomField1,
                        CustomField2 = order.CustomField2,
                        CustomField3 = order.CustomField3,
                        CustomField4 = order.CustomField4,
                        CustomField5 = order.CustomField5?.ToString() ?? string.Empty
                    });

                    await _db.SaveChangesAsync()
                        .ConfigureAwait(continueOnCapturedContext: false);

                    // The added event is raised only after its history log has been saved, which
                    // is the reverse of the completion order above.
                    boxAddedAction?.Invoke(boxAdded);
                }
            }

            // Runs after all box changes are saved and receives the pack-complete callback.
            var isPackedComplete = await OrderPackedCompleteAsync(data.OrderId, data.DeviceId, packCompleteAction)
                .ConfigureAwait(continueOnCapturedContext: false);

            // Short picks are packed only when the result is exactly true.
            if (isPackedComplete == true)
            {
                await PackShortPicksAsync(data.OrderId)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            // Boxes are read again so the response reflects the closures and any new box. A null
            // result becomes an empty list.
            var shippingBoxes = await GetShippingBoxesAsync(data.OrderId)
                .ConfigureAwait(continueOnCapturedContext: false);

            return new OldOrderMgmtPackingGetShippingBoxesResponse()
            {
                IsPackedComplete = isPackedComplete,
                ShippingBoxes = shippingBoxes ?? []
            };
        }
    }
}
