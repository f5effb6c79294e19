/*
 * Closes the order's in-process shipping box, if any, and adds the next numbered box, taking its
 * size and weight from a box configuration and its device and user names from the device record.
 * The order is loaded with its boxes so the open one can be completed and the highest box number
 * found. Changes are saved twice: first the status change, then the new box. The only returned
 * error is for a missing order.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.Orders;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    public async Task<ErrorOr<ShippingBox>> AutoCreatePackingBoxAsync(OldOrderMgmtCreatePackingBox data)
    {
        // The in-memory search for the open box and the numbering below both read this included
        // ShippingBoxes collection.
        var order = await _db.OrderHeaders.Include(oh => oh.ShippingBoxes)
            .FirstOrDefaultAsync(oh => oh.Id == data.OrderId).ConfigureAwait(false);
        // The device may be missing; the new box's Device and User then fall back to empty
        // strings.
        var device = await _db.Devices
            .AsNoTracking()
            .FirstOrDefaultAsync(d => d.Id == data.DeviceId).ConfigureAwait(false);

        if (order == null)
        {
            return Error.NotFound("General.NotFound", "Order not found.");
        }

        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

        BoxConfig? boxConfig = null;
        // With no BoxConfigId the box gets no config and zero dimensions and weight; the default
        // fallback applies only when a given id matches nothing.
        if (data.BoxConfigId.HasValue)
        {
            boxConfig = await _db.BoxConfigs.FirstOrDefaultAsync(b => b.Id == data.BoxConfigId).ConfigureAwait(false);
            
            //If the box config was not found and shipping is enabled, use the default box config for the order's package type.
            if (boxConfig == null && appSettings.ShippingEnabled)
            {
                boxConfig = await _db.BoxConfigs
                    .FirstOrDefaultAsync(b => b.IsDefault && b.BoxType == order.PackageType).ConfigureAwait(false);
            }
        }
        
        //Close out open box
        var openBox = order.ShippingBoxes.FirstOrDefault(sb => sb.Status == ShippingBoxStatus.InProcess);
        
        if(openBox != null)
        {
            openBox.Status = ShippingBoxStatus.Complete;
        }
        
        await _db.SaveChangesAsync().ConfigureAwait(false);
        
        // Completed boxes count too: boxes numbered 1, 2 and 3 give 4, and an order with no boxes
        // starts at 1.
        var max = order.ShippingBoxes.OrderByDescending(sb => sb.BoxNumber).FirstOrDefault();
        var boxNumber = 1;

        if (max != null)
        {
            boxNumber = max.BoxNumber + 1;
        }

        var label = "";

        if (appSettings.CreateShippingLPN)
        {
            // For example, order number 1234 and box 7 give "1234-007".
            label = $"{order.OrderNumber}-{boxNumber:000}";
        }
        else
        {
            label = data.LpnString;
        }
        
        var box = new ShippingBox
        {
            BoxNumber = boxNumber,
            Label = label,
            OrderHeaderId = order.Id,
            Device = device?.Name ?? string.Empty,
            User = device?.LastUserName ?? string.Empty,
            BoxAttributesId = boxConfig?.Id,
            Length = boxConfig?.Length ?? 0m,
            Width = boxConfig?.Width ?? 0m,
            Height = boxConfig?.Height ?? 0m,
            Weight = boxConfig?.BoxWeight ?? 0m
        };
        
        _db.ShippingBoxes.Add(box);
        
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return box;
    }
}
