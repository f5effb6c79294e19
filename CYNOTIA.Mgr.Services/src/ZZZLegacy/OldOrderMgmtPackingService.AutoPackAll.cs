/*
 * Verifies and packs a set of orders in one pass, one order at a time. The device, app settings,
 * user and orders are loaded first, with each order's lines and their picks, carts, box items,
 * item, pick location and lot/serial records. For each order a box is created, and every line
 * still needing work is marked verified and packed and taken out of its current cart. A box item
 * is added for the picked quantity that is not yet packed. The changes are saved before the box is
 * closed by id, then an optional print, a history log and the verify callback follow. The first
 * error returns at once, so orders handled before it stay saved.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy;

using Abst.SystemTriggers.Legacy;
using Dom.Entities;
using Dom.Entities.Enums;
using LinqKit;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Dom;
using Users;
using AppSetting;
using Models;

/// <summary>
/// Obsolete service for order packing and verification operations using the old order management workflow.
/// This class is marked as obsolete and will be removed once all clients are migrated to the new PackingService.
/// New orders should use the PackingService instead of this implementation.
/// </summary>
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Automatically verifies and packs all selected orders in one operation using the legacy workflow.
    /// Creates packing boxes for each order and marks all items as picked and packed.
    /// </summary>
    public async Task<ErrorOr<Success>> AutoPackAllAsync(List<int> fulfillmentIds, int deviceId, int userId,
        Action<VerifyComplete> verifyCompleteAction, Action<PackingBoxComplete> packingBoxCompleteAction, Action<FulfillmentPackComplete> fulfillmentPackingCompleteAction)
    {
        // The device is only read, so it is not tracked; its name and last user name label the
        // callbacks, the print job and the history log.
        var device = await _db.Devices
            .AsNoTracking()
            .FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

        if (device == null)
        {
            return Error.NotFound(description: "Device not found.");
        }

        // The settings are used only for the VerifyAutoPrint check further down.
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        
        if (settings == null)
        {
            return Error.Failure(description: "Could not get app settings.");
        }

        // The user is not null-checked; only the user name is used, with an empty fallback, when
        // the box is closed.
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        // These includes load the collections that the line selection and sums below rely on.
        // Batch, CartCompartment, CartType and Client on the order are not included here, and
        // every use of them is null-conditional.
        var fulfillments = await _db.OrderHeaders
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.OrderDetailPicks)
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.CurrentCart)
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.ShippingBoxItems)
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.ItemMaster)
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.PickLocation)
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.PreviousCart)
            .Include(f => f.OrderDetails)
            .ThenInclude(l => l.OrderDetailLotSerials)
            .Where(f => fulfillmentIds.Contains(f.Id))
            .ToArrayAsync().ConfigureAwait(false);

        // Only an empty result fails; ids that match no order are skipped silently.
        if (fulfillments.Length == 0)
        {
            return Error.NotFound(description: "Orders not found.");
        }

        foreach (var fulfillment in fulfillments)
        {
            var pickCompletes = new List<PickComplete>();
            
            // The LPN is built from the order number, e.g. order "1001" gives "AutoPack-1001".
            var boxResult = await AutoCreatePackingBoxAsync(new OldOrderMgmtCreatePackingBox()
            {
                OrderId = fulfillment.Id,
                DeviceId = device.Id,
                LpnString = $"AutoPack-{fulfillment.OrderNumber}"
            }).ConfigureAwait(false);
            
            if (boxResult.IsError)
            {
                 return boxResult.Errors;
            }
            
            var box = boxResult.Value;
            
            // The unlock is persisted by the save after the line loop.
            fulfillment.OrderLock = false;
            
            var completedShort = false;
            
            // Selects lines picked beyond what is already boxed, or lines with nothing picked that
            // are not yet verified. For example, picks 5 with box items 3 is selected; picks 5
            // with box items 5 is skipped; picks 0 with Verified status is skipped. The query is
            // deferred and is enumerated again by each use below.
            var lines = fulfillment.OrderDetails.Where(l => l.OrderDetailPicks.Sum(odp => odp.Quantity) > l.ShippingBoxItems.Sum(sbi => sbi.Quantity) ||
                                                             (l.OrderDetailPicks.Sum(a => a.Quantity) == 0 && l.VerifyStatus != OrderDetailVerifyStatus.Verified));
            
            // Records each selected line's boxed quantity before any new box item is added, so the
            // quantity added below covers only the remainder.
            var linesAlreadyPacked = lines.ToDictionary(l => l.Id, l => l.ShippingBoxItems.Sum(sbi => sbi.Quantity));
            
            foreach (var line in lines.Where(l => l.OrderHeaderId == fulfillment.Id))
            {
                // Every selected line is marked verified, even one with nothing picked.
                line.VerifyStatus = OrderDetailVerifyStatus.Verified;
                line.VerifiedUserId = userId;
                
                if (line.CurrentCartId != null)
                {
                    var cart = line.CurrentCart!;
                    var cartLines = _db.Entry(cart).Collection(c => c.CurrentCartOrderDetails);

                    // The collection must be fully loaded so that the count after the removal
                    // covers every line still in the cart.
                    if (!cartLines.IsLoaded)
                    {
                        await cartLines.LoadAsync().ConfigureAwait(false);
                    }
                    
                    // Records the cart the line is leaving.
                    line.PreviousCartId = line.CurrentCartId;
                    line.CurrentCartId = null; //Line is no longer in the cart it was.
                    cart.CurrentCartOrderDetails.Remove(line);

                    // Checked after the line is removed from the cart's fully loaded collection,
                    // so the count reflects only the lines still in the cart.
                    if (cart.CurrentCartOrderDetails.Count == 0)
                    {
                        //If the cart is emptied, clear the staging location
                        cart.StagingLocation = "";
                    }
                }
                
                // Total picked quantity; a null pick collection counts as 0.
                var quantity = line.OrderDetailPicks?.Sum(p => p.Quantity) ?? 0;

                if (quantity == 0)
                {
                    // A line with nothing picked gets no box item and is flagged as short-packed.
                    line.PackStatus = PackStatus.PackedWithShortPacks;
                }
                else
                {
                    // The quantity added is picked minus already boxed, e.g. picked 5 with 3
                    // already boxed adds 2. Lot and serial numbers are joined with ", ".
                    box.ShippingBoxItems.Add(new ShippingBoxItem
                    {
                        ShippingBoxId = box.Id,
                        OrderDetailId = line.Id,
                        Quantity = quantity - linesAlreadyPacked[line.Id],
                        UOM = line.UnitOfMeasure,
                        SerialNumber = string.Join(", ", line.OrderDetailLotSerials.Select(l => l.SerialNumber)),
                        LotNumber = string.Join(", ", line.OrderDetailLotSerials.Select(l => l.LotNumber)),
                    });
                }

                // Short-packed lines are also set to Packed.
                line.Status = OrderDetailStatus.Packed;

                // Any line ordered above its picked quantity marks the whole order as completed
                // short, e.g. 10 ordered with 8 picked.
                if (line.Quantity > quantity)
                {
                    completedShort = true;
                }
                
                // One PickComplete per processed line is collected for the order's VerifyComplete.
                // The user here is the device's last user name, not userId. The pick time comes
                // from the first pick, or DateTime.MinValue when there is none.
                pickCompletes.Add(new PickComplete
                {
                    LineNumber = line.LineNumber,
                    ItemNumber = line.ItemMaster.ItemNumber,
                    OrderNumber = fulfillment.OrderNumber,
                    PickLocation = line.PickLocation?.Name ?? string.Empty,
                    Quantity = quantity,
                    BundleNumber = line.BundleNumber,
                    CartLabel = line.PreviousCart?.Label,
                    HasOverflow = line.HasOverflow,
                    PickedDateTime = line.OrderDetailPicks?.FirstOrDefault()?.PickedDateTime ?? DateTime.MinValue,
                    UserId = device.LastUserName ?? string.Empty,
                    LineNote = line.Notes,
                    HostId = line.HostId,
                    BatchName = fulfillment.Batch?.Name,
                    CartCompartment = fulfillment.CartCompartment?.CompartmentName,
                    CartType = fulfillment.CartType?.Name,
                    UOM = line.UnitOfMeasure,
                    ClientCode = fulfillment.Client?.Prefix ?? string.Empty,
                    Details = line.OrderDetailLotSerials.Select(odl => new PickCompleteDetail()
                    {
                        LotNumber = odl.LotNumber,
                        DetailQuantity = odl.Quantity,
                        SerialNumber = odl.SerialNumber,
                    }).ToList()
                });
            }

            // Saves the line statuses, cart changes and new box items before the box is closed,
            // since the close is given only the box id.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // The box and fulfillment callbacks are passed through to the close; a close error
            // stops the remaining orders.
            var shuttingResult = await CloseShippingBoxAsync(box.Id, user?.UserName ?? string.Empty, packingBoxCompleteAction,
                fulfillmentPackingCompleteAction).ConfigureAwait(false);

            if (shuttingResult.IsError)
            {
                return shuttingResult.Errors;
            }
            
            if (settings.VerifyAutoPrint)
            {
                var printResult = await _printingService.PrintMessageAsync(fulfillment.OrderNumber,
                    device.Name ?? string.Empty).ConfigureAwait(false);

                // An ErrorCode above 0 counts as a print failure; it is only logged and does not
                // stop packing.
                if (printResult.ErrorCode > 0)
                {
                    _logger.LogError(printResult.Message);
                }
            }

            // One history record per order; CustomField5 is stored as text, or empty when null.
            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.PackingBoxComplete,
                Device = device.Name ?? string.Empty,
                User = device.LastUserName ?? string.Empty,
                OrderNumber = fulfillment.OrderNumber,
                Batch = fulfillment.Batch?.Name ?? string.Empty,
                RecordDateTime = DateTime.UtcNow,
                CustomField1 = fulfillment.CustomField1,
                CustomField2 = fulfillment.CustomField2,
                CustomField3 = fulfillment.CustomField3,
                CustomField4 = fulfillment.CustomField4,
                CustomField5 = fulfillment.CustomField5?.ToString() ?? string.Empty,
                Attributes = fulfillment.ExternalId,
                Status = "Verified",
            });
            
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // The callback runs only after the order's packing and history log have been saved.
            // CalculatedWeight comes from the box, and the box dimensions may be null when the box
            // has no attributes.
            verifyCompleteAction(new VerifyComplete
            {
                OrderNumber = fulfillment.OrderNumber,
                BatchName = fulfillment.Batch?.Name ?? string.Empty,
                CartCompartment = fulfillment.CartCompartment?.CompartmentName ?? string.Empty,
                CartType = fulfillment.CartType?.Name ?? string.Empty,
                PickCompletes = pickCompletes,
                UserId = device.LastUserName ?? string.Empty,
                Device = device.Name ?? string.Empty,
                HostId = fulfillment.ExternalId ?? string.Empty,
                Host = fulfillment.ECommerceShop,
                CompletedShort = completedShort,
                CalculatedWeight = box.Weight,
                CustomField1 = fulfillment.CustomField1 ?? string.Empty,
                CustomField2 = fulfillment.CustomField2 ?? string.Empty,
                CustomField3 = fulfillment.CustomField3 ?? string.Empty,
                CustomField4 = fulfillment.CustomField4 ?? string.Empty,
                CustomField5 = fulfillment.CustomField5,
                ClientCode = fulfillment.Client?.Prefix ?? string.Empty,
                BoxInfo = new BoxInfo()
                {
                    Height = box.BoxAttributes?.Height,
                    Width = box.BoxAttributes?.Width,
                    Length = box.BoxAttributes?.Length,
                    BoxWeight = box.BoxAttributes?.BoxWeight
                }
            });
            
            // Saves any changes tracked since the history log was saved.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }
        
        // Success is returned only after every loaded order has been packed.
        return new Success();
    }
}
