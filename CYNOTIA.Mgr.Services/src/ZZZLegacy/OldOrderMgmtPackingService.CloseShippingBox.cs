/*
 * Closes a shipping box and moves the order's packing forward. It loads the device and the box,
 * together with the box's order details, picks and packed items. It marks the box complete, hands
 * a completion event to the optional callback, and writes a history record. If picked quantity is
 * still left unpacked and the CreateShippingLPN setting is on, it creates the next box, logs it
 * and raises its own callback. It then finalizes packed details, checks whether the order is fully
 * packed, packs short picks only in that case, and returns the order's current boxes.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Encapsulates the Packing workflow lifecycle for legacy order management.
/// </summary>
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Marks a shipping box as complete and returns the updated packing shipping boxes.
    /// </summary>
    /// <param name="data">Input data containing ShippingBoxId and DeviceId.</param>
    /// <param name="boxCompleteAction">Optional callback to invoke after the shipping box is marked complete.</param>
    /// <param name="packCompleteAction">Optional callback to invoke after the order is marked packed complete.</param>
    /// <param name="boxAddedAction">Optional callback to invoke after a new shipping box is added to the order.</param>
    /// <returns>Updated packing view model for the associated order header.</returns>
    public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> CloseShippingBoxAsync(OldOrderMgmtCloseShippingBoxData data, Func<PackingBoxComplete, Task>? boxCompleteAction = null, Func<FulfillmentPackComplete, Task>? packCompleteAction = null, Func<PackingBoxAdded, Task>? boxAddedAction = null)
    {
        // The device is read without tracking because it is only used for its name, last user and
        // location name.
        var device = await _db.Devices
            .AsNoTracking()
            .Include(d => d.Location)
            .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
            .ConfigureAwait(false);

        if (device == null)
        {
            return Error.NotFound("General.NotFound", "Device not found");
        }

        // The box is tracked so the status change is saved later. Split queries keep the three
        // collection includes from multiplying rows. The box's own ShippingBoxItems, with each
        // item's OrderDetail and ItemMaster, are filled through the OrderDetails include by EF
        // Core relationship fixup.
        var sb = await _db.ShippingBoxes
            .Include(sb => sb.BoxAttributes)
            .Include(sb => sb.OrderHeader)
                .ThenInclude(oh => oh.OrderDetails)
                    .ThenInclude(od => od.ItemMaster)
             .Include(sb => sb.OrderHeader)
                .ThenInclude(oh => oh.OrderDetails)
                    .ThenInclude(od => od.OrderDetailPicks)
             .Include(sb => sb.OrderHeader)
                .ThenInclude(oh => oh.OrderDetails)
                    .ThenInclude(od => od.ShippingBoxItems)
            .AsSplitQuery()
            .FirstOrDefaultAsync(sb => sb.Id == data.ShippingBoxId).ConfigureAwait(false);

        if (sb == null)
        {
            return Error.NotFound("General.NotFound", "Shipping Box not found");
        }

        // This change is saved only by the SaveChangesAsync call after the history log is added.
        // If the completion callback throws, the box stays unsaved.
        sb.Status = ShippingBoxStatus.Complete;
        sb.User = device.LastUserName;
        // Weight and Cube sum the item master value times quantity. For example, items weighing
        // 1.5 with quantity 2 and 3.0 with quantity 1 give 6.0. For each dimension, the
        // BoxAttributes value wins over the box's own value when BoxAttributes exists.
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
            BoxInfo = new CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy.BoxInfo()
            {
                Height = sb.BoxAttributes?.Height ?? sb.Height,
                Length = sb.BoxAttributes?.Length ?? sb.Length,
                Width = sb.BoxAttributes?.Width ?? sb.Width,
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
        
        if (boxCompleteAction is not null)
        {
            // Awaited before anything is persisted, so the event describes a completion that has
            // not yet been saved.
            await boxCompleteAction(boxComplete);
        }

        // Uses the box's own dimensions, not BoxAttributes, formatted with the current culture.
        // Length 12, width 8.5 and height 4 become "12.00x8.50x4.00".
        var boxDetails = $"{string.Format("{0:0.00}", sb.Length)}x{string.Format("{0:0.00}", sb.Width)}x{string.Format("{0:0.00}", sb.Height)}";
        // Device and User come from the box, and the box's User was just set from the device's
        // last user.
        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = sb.OrderHeader.OrderNumber,
            BoxLabel = sb.Label,
            Device = sb.Device,
            User = sb.User,
            Type = HistoryLogRecordType.PackingBoxComplete,
            RecordDateTime = DateTime.UtcNow,
            Attributes = boxDetails,
            Notes = sb.BoxAttributes?.BoxCode ?? string.Empty,
            CustomField1 = sb.OrderHeader.CustomField1,
            CustomField2 = sb.OrderHeader.CustomField2,
            CustomField3 = sb.OrderHeader.CustomField3,
            CustomField4 = sb.OrderHeader.CustomField4,
            CustomField5 = sb.OrderHeader.CustomField5 != null ? sb.OrderHeader.CustomField5.Value.ToString() : "",
        });
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Picked minus packed is summed across every detail before clamping, so a detail packed
        // beyond its picks offsets another. Picked 5 and packed 3 (+2) plus picked 1 and packed 2
        // (-1) gives 1.
        var shipQty = 0;
        foreach (var od in sb.OrderHeader.OrderDetails)
        {
            var pickedQty = od.OrderDetailPicks.Sum(odp => odp.Quantity);
            var packedQty = od.ShippingBoxItems.Sum(sbi => sbi.Quantity);
            shipQty += pickedQty - packedQty;
        }
        // A negative total means nothing is left to pack, so it is treated as zero.
        shipQty = shipQty <= 0 ? 0 : shipQty;

        // The header is reloaded with its boxes and shipping info. The null-forgiving use below
        // assumes the order still exists.
        var oh = await _db.OrderHeaders
            .Include(oh => oh.ShippingBoxes)
            .Include(oh => oh.ShippingInfo)
            .FirstOrDefaultAsync(oh => oh.Id == sb.OrderHeaderId)
            .ConfigureAwait(false);

        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        if (shipQty > 0 && appSettings.CreateShippingLPN)
        {
            var input = new OldOrderMgmtCreatePackingBox
            {
                OrderId = oh!.Id,
                DeviceId = data.DeviceId
            };

            // The new box reuses the order's box configuration when one is set.
            if (oh.ShippingInfo?.BoxConfigId != null)
            {
                input.BoxConfigId = oh.ShippingInfo.BoxConfigId;
            }

            var result = await AutoCreatePackingBoxAsync(input).ConfigureAwait(false);

            if (result.IsError)
            {
                // The completed box and its history log were already saved, so an error here
                // returns without rolling them back.
                return result.Errors;
            }

            var boxAdded = new PackingBoxAdded
            {
                OrderNumber = oh.OrderNumber,
                BoxNumber = result.Value.BoxNumber,
                Label = result.Value.Label ?? string.Empty,
                Device = result.Value.Device ?? string.Empty,
                User = result.Value.User ?? string.Empty,
                ShippingLocation= device.Location?.Name ?? string.Empty,
            };

            // This log takes label, device and user from the newly created box rather than from
            // the box just closed.
            _db.HistoryLogs.Add(new HistoryLog
            {
                OrderNumber = oh.OrderNumber,
                BoxLabel = result.Value.Label,
                Device = result.Value.Device,
                User = result.Value.User,
                Type = HistoryLogRecordType.PackingBoxAdded,
                RecordDateTime = DateTime.UtcNow,
                CustomField1 = oh.CustomField1,
                CustomField2 = oh.CustomField2,
                CustomField3 = oh.CustomField3,
                CustomField4 = oh.CustomField4,
                CustomField5 = oh.CustomField5 != null ? oh.CustomField5.Value.ToString() : "",
            });
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // Unlike the completion callback, this one runs after the save.
            if (boxAddedAction is not null)
            {
                await boxAddedAction(boxAdded);
            }
        }

        // Packed details are finalized before the completion check so that check sees the updated
        // state.
        await FinalizePackedOrderDetailsAsync(sb.OrderHeaderId).ConfigureAwait(false);

        var packCompleteResult = await OrderPackedCompleteAsync(sb.OrderHeaderId, data.DeviceId, packCompleteAction).ConfigureAwait(false);

        // Short picks are packed only when the order counts as fully packed.
        if (packCompleteResult)
        {
            await PackShortPicksAsync(sb.OrderHeaderId).ConfigureAwait(false);
        }

        var packingShippingBoxes = await GetShippingBoxesAsync(sb.OrderHeaderId).ConfigureAwait(false);

        // A null box list is returned as an empty list.
        return new OldOrderMgmtPackingGetShippingBoxesResponse
        {
            IsPackedComplete = packCompleteResult,
            ShippingBoxes = packingShippingBoxes ?? new List<OldOrderMgmtPackingShippingBox>()
        };
    }
}
