/*
 * Handles the packing stage of an order's shipping boxes: it reads boxes as flat models, splits an
 * item's quantity into new boxes, records scans or typed quantities, changes box attributes with a
 * plastic-bag split, deletes boxes and replaces an item's serials. Every change goes through the
 * shared context `_db` and is saved there. Most public methods end by rereading the order's boxes
 * with `GetExistingShippingBoxesForOrderAsync`, so callers get the saved state. Serials live as
 * one separator-joined string in `ScannedSerials`. An optional callback gets a
 * `FulfillmentPackComplete` when an item's quantity equals `QuantityToOrder` minus
 * `QuantityPrePacked`.
 */
using System.Linq.Expressions;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.DataAccess.Models;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Abstractions;
using CYNOTIA.Mgr.Services.ZZZLegacy.ArgsAndParams;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use PackingService instead. This class will be removed after all clients are migrated to the new order management functionality.")]
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// Projects every box of the order, with its type, attributes, station and items, into the
    /// packing models in one query. It returns an empty list when no box matches. Each item's
    /// serial string is split with empty entries dropped, so "A&lt;sep&gt;B&lt;sep&gt;" yields two
    /// serials. The hopper name depends on the `UseNewHopperScheme` setting.
    /// </summary>
    public async Task<List<OldOrderMgmtPackingShippingBox>> GetExistingShippingBoxesForOrderAsync(int orderId)
    {
        var result = await _db.ShippingBoxes
            .Include(sb => sb.ShippingBoxType)
            .Include(sb => sb.BoxAttributes)
            .Include(sb => sb.Station)
            .Include(sb => sb.ShippingBoxItems).ThenInclude(boxItem => boxItem.OrderDetail).ThenInclude(orderDetail => orderDetail.ItemMaster)
            .Where(sb => sb.OrderId == orderId)
            .Select(sb => new OldOrderMgmtPackingShippingBox
            {
                Id = sb.Id,
                Name = sb.GetHopperName(_appSettings.SettingsDto.UseNewHopperScheme),
                ShippingBoxType = sb.ShippingBoxType == null ? null : new ShippingBoxType
                {
                    Id = sb.ShippingBoxType.Id,
                    Name = sb.ShippingBoxType.Name,
                },
                BoxAttributes = sb.BoxAttributes == null ? null : new BoxConfig
                {
                    Id = sb.BoxAttributes.Id,
                    Name = sb.BoxAttributes.Name,
                    BoxWeight = sb.BoxAttributes.BoxWeight
                },
                Station = sb.Station == null ? null : new Device
                {
                    Id = sb.Station.Id,
                    LongIdentifier = sb.Station.LongIdentifier
                },
                ShippingBoxItems = sb.ShippingBoxItems == null ? null : sb.ShippingBoxItems.Select(item => new OldOrderMgmtPackingShippingBoxItem
                {
                    Id = item.Id,
                    Quantity = item.Quantity,
                    ScannedItems = item.ScannedSerials!.Split(_scannedSerialsSeparator, StringSplitOptions.RemoveEmptyEntries),
                    OrderDetailId = item.OrderDetail == null ? null : item.OrderDetail!.Id,
                    Sku = item.OrderDetail == null || item.OrderDetail.ItemMaster == null ? null : item.OrderDetail.ItemMaster.Sku,
                    FulfillmentOrderDetail = new()
                    {
                        Id = item.OrderDetail!.FulfillmentOrderDetail!.Id,
                        QuantityToOrder = item.OrderDetail.FulfillmentOrderDetail.QuantityToOrder,
                        FulfillmentGroupId = item.OrderDetail.FulfillmentOrderDetail.FulfillmentGroupId
                    }
                }).ToList(),
                Weight = sb.Weight
            })
            .ToListAsync().ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Computes the box weight as the box config weight plus the sum of each stored item's
    /// `ItemWeight` times `Quantity`. The weight is only set on the entity; nothing is saved here,
    /// so a later `SaveChangesAsync` must persist it. Example: box 2.5, items 3 × 1.2 and 1 × 0.4
    /// give 2.5 + 4.0 = 6.5.
    /// </summary>
    private async Task SetShippingBoxWeightAsync(ShippingBox shippingBox)
    {
        // 1. Add the Box Weight (loaded box attributes first, then lookup by ID)
        decimal boxWeight = shippingBox.BoxAttributes?.BoxWeight
            ?? (shippingBox.BoxAttributesId.HasValue
                ? await _db.BoxConfigs.Where(bc => bc.Id == shippingBox.BoxAttributesId).Select(bc => bc.BoxWeight).FirstOrDefaultAsync().ConfigureAwait(false)
                : 0);

        // 2. Add the sum of the child items (quantity * unit weight)
        var itemsWeight = await _db.ShippingBoxItems
            .Where(sbi => sbi.ShippingBoxId == shippingBox.Id)
            .SumAsync(sbi => (decimal?)(sbi.OrderDetail!.ItemMaster!.ItemWeight * sbi.Quantity)).ConfigureAwait(false);

        shippingBox.Weight = boxWeight + (itemsWeight ?? 0);
    }

    /// <summary>
    /// Splits one item's quantity into new boxes for the station's current order. Each box takes at
    /// most the cap from the station's perimeter box `CubicInches`, or everything left when no cap
    /// is set. Example: quantity 25 with cap 10 gives boxes of 10, 10 and 5.
    /// </summary>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> CreateNewShippingBoxItemAsync(int deviceId, int shippingBoxItemId, Action<FulfillmentPackComplete>? packCompleteAction)
    {
        var shippingBoxItem = await _db.ShippingBoxItems
            .Include(sbi => sbi.OrderDetail!).ThenInclude(od => od.ItemMaster)
            .Include(sbi => sbi.ShippingBox)
            .FirstOrDefaultAsync(sbi => sbi.Id == shippingBoxItemId).ConfigureAwait(false);
        // Both the item and its order detail are needed: the detail supplies the ID for the new
        // items and the pack-complete data.
        if (shippingBoxItem is null
            || shippingBoxItem.OrderDetail is null)
        {
            return Error.Failure(description: $"No shipping box item found for shipping box item ID {shippingBoxItemId}");
        }

        var station = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);
        if (station is null)
        {
            return Error.Failure(description: $"No station found for device ID {deviceId}");
        }

        var shippingBoxQtyRemaining = shippingBoxItem.Quantity;
        // Rejecting zero or negative quantities also ensures the loop below makes at least one
        // box.
        if (shippingBoxQtyRemaining <= 0)
        {
            return Error.Failure(description: $"Shipping box item {shippingBoxItem.Id} has no quantity remaining to pack into a shipping box.");
        }

        var updateShippingBoxItemWeightTasks = new List<Task>();
        var shippingBoxItems = new List<ShippingBoxItem>();

        while (shippingBoxQtyRemaining > 0)
        {
            // The legacy ID combines station ID, today's date as yyyyMMdd and the station's
            // current order ID.
            var shippingBox = new ShippingBox()
            {
                PackStartDate = DateTime.Now,
                OrderId = station.CurrentOrderId,
                StationId = deviceId,
                ShippingBoxLegacyId = $"STN#{station.Id}--DATE#{DateTime.Now:yyyyMMdd}--ORD#{station.CurrentOrderId}"
            };

            _db.ShippingBoxes.Add(shippingBox);
            // The box is saved at once so it has its key before the new item refers to it by
            // `shippingBox.Id`.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // With no cap, `Math.Min` returns the whole remainder, so the loop ends after one box.
            var splitQty = Math.Min(station.Perimeter?.Direction?.Box?.CubicInches ?? shippingBoxQtyRemaining, shippingBoxQtyRemaining);
            var newBoxItem = CreateNewBoxItem(shippingBoxItem.OrderDetail, shippingBox.Id, splitQty);
            shippingBoxQtyRemaining -= splitQty;
            shippingBoxItems.Add(newBoxItem);

            // Set the weights of the individual boxes
            updateShippingBoxItemWeightTasks.Add(SetShippingBoxWeightAsync(shippingBox));
        }

        // Waits for every weight computation started in the loop before the pack-complete check
        // and the reread.
        await Task.WhenAll(updateShippingBoxItemWeightTasks).ConfigureAwait(false);

        // Fires the callback only when one is passed and the item quantity equals ordered minus
        // pre-packed. Example: 10 ordered and 4 pre-packed fires at quantity 6.
        if (shippingBoxItem.Quantity == shippingBoxItem.OrderDetail.QuantityToOrder - shippingBoxItem.OrderDetail.QuantityPrePacked
            && packCompleteAction is not null)
        {
            packCompleteAction(new FulfillmentPackComplete
            {
                FulfillmentOrderDetail = new()
                {
                    Id = shippingBoxItem.OrderDetail.FulfillmentOrderDetail!.Id,
                    FulfillmentGroup = new()
                    {
                        Origin = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.FulfillmentGroup!.Origin,
                        OutboundOrderId = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.FulfillmentGroup!.OutboundOrderId,
                        FulfillmentCarrier = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.FulfillmentGroup!.FulfillmentCarrier
                    },
                    VendorSku = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.VendorSku,
                    Sku = shippingBoxItem.OrderDetail.ItemNumber,
                    Quantity = shippingBoxItem.OrderDetail.QuantityToOrder
                }
            });
        }

        // A station with no current order reads boxes for order ID 0.
        var result = await GetExistingShippingBoxesForOrderAsync(station.CurrentOrderId ?? 0).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Only builds an item for the given box, order detail and split quantity, with no rate; it
    /// does not add the item to `_db`.
    /// </summary>
    private ShippingBoxItem CreateNewBoxItem(OrderDetail orderDetail, int shippingBoxId, int splitQty)
    {
        return new ShippingBoxItem
        {
            ShippingBoxId = shippingBoxId,
            Quantity = splitQty,
            OrderDetailId = orderDetail.Id,
            Rate = null
        };
    }

    /// <summary>
    /// Handles one scan input for an item. Input starting with '-' is a typed quantity that
    /// replaces `Quantity`. For a serialized item the serial is appended. Otherwise `Quantity` goes
    /// up by one. Every path saves and returns the order's refreshed boxes.
    /// </summary>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> AddScannedItemToBoxesAsync(int shippingBoxItemId, string serialNumber, Action<FulfillmentPackComplete>? packCompleteAction)
    {
        try
        {
            // Loads the order detail chain down to the carrier so the pack-complete payload can be
            // built without further queries.
            var shippingBoxItem = await _db.ShippingBoxItems
                .Include(sbi => sbi.OrderDetail).ThenInclude(od => od.ItemMaster)
                .Include(sbi => sbi.OrderDetail).ThenInclude(od => od.FulfillmentOrderDetail).ThenInclude(fod => fod!.FulfillmentGroup).ThenInclude(fog => fog!.FulfillmentCarrier)
                .Include(sbi => sbi.ShippingBox).ThenInclude(sb => sb!.Order)
                .FirstOrDefaultAsync(sbi => sbi.Id == shippingBoxItemId).ConfigureAwait(false);
            if (shippingBoxItem is null)
            {
                return Error.Failure(description: $"No shipping box item found for shipping box item ID {shippingBoxItemId}");
            }

            if (shippingBoxItem.OrderDetail is null)
            {
                return Error.Failure(description: $"No order detail found for shipping box item ID {shippingBoxItemId}");
            }

            // Negative serial indicates it was typed as a quantity amount and must be processed as such
            if (serialNumber.Trim().StartsWith('-')) {
                // "-12" parses as an int and stores 12. "-2.7" fails the int parse, parses as a
                // decimal, and the cast truncates it to 2. If neither parses, the quantity is left
                // as is but still saved.
                if (int.TryParse(serialNumber, out int quantityAmount)) {
                    shippingBoxItem.Quantity = -quantityAmount; 
                }

                else if (decimal.TryParse(serialNumber, out decimal decimalQuantityAmount)) {
                    shippingBoxItem.Quantity = (int)-decimalQuantityAmount;
                }

                // This path returns before the pack-complete check, so a typed quantity never
                // fires the callback.
                await _db.SaveChangesAsync().ConfigureAwait(false);

                var finalResult = await GetExistingShippingBoxesForOrderAsync(shippingBoxItem.ShippingBox!.OrderId ?? 0).ConfigureAwait(false);

                return finalResult;
            }

            // A serialized scan adds a serial but leaves `Quantity` unchanged.
            if (shippingBoxItem.OrderDetail.ItemMaster!.IsSerialized is true)
            {
                // `Contains` runs on the joined string, so it matches substrings: a serial found
                // inside a stored one is also reported as assigned.
                if (shippingBoxItem.ScannedSerials!.Contains(serialNumber))
                {
                    return Error.Failure(description: $"Serial number {serialNumber} is already assigned to shipping box item ID {shippingBoxItemId}");
                }

                // Each serial is followed by a separator, so the stored string ends with one;
                // readers drop it with `RemoveEmptyEntries`.
                shippingBoxItem.ScannedSerials += serialNumber + _scannedSerialsSeparator;
            }

            else
            {
                shippingBoxItem.Quantity++;
            }

            await _db.SaveChangesAsync().ConfigureAwait(false);

            // The boxes are reread after the save and before the callback, so the returned list
            // does not depend on the callback.
            var result = await GetExistingShippingBoxesForOrderAsync(shippingBoxItem.ShippingBox!.OrderId ?? 0).ConfigureAwait(false);

            // Same completion rule as in `CreateNewShippingBoxItemAsync`; this payload also
            // carries `QuantityPrePacked`.
            if (shippingBoxItem.Quantity == shippingBoxItem.OrderDetail.QuantityToOrder - shippingBoxItem.OrderDetail.QuantityPrePacked
                && packCompleteAction is not null)
            {
                packCompleteAction(new FulfillmentPackComplete
                {
                    FulfillmentOrderDetail = new()
                    {
                        Id = shippingBoxItem.OrderDetail.FulfillmentOrderDetail!.Id,
                        FulfillmentGroup = new()
                        {
                            Origin = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.FulfillmentGroup!.Origin,
                            OutboundOrderId = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.FulfillmentGroup!.OutboundOrderId,
                            FulfillmentCarrier = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.FulfillmentGroup!.FulfillmentCarrier
                        },
                        VendorSku = shippingBoxItem.OrderDetail.FulfillmentOrderDetail.VendorSku,
                        QuantityPrePacked = shippingBoxItem.OrderDetail.QuantityPrePacked,
                        Sku = shippingBoxItem.OrderDetail.ItemNumber,
                        Quantity = shippingBoxItem.OrderDetail.QuantityToOrder
                    }
                });
            }

            return result;
        }
        catch (Exception ex)
        {
            // On any exception this logs, reloads the item and undoes the scan by removing every
            // occurrence of the serial and lowering `Quantity` by one, whichever branch was
            // running. It then returns a failure carrying the exception message.
            _logger.LogError(ex, "Error in AddScannedItemToBoxesAsync with shippingBoxItemId {ShippingBoxItemId} and serialNumber {SerialNumber}. Scanned serial will be removed from shipping box item and error will be returned to caller.", shippingBoxItemId, serialNumber);
            var shippingBoxItem = await _db.ShippingBoxItems.FirstOrDefaultAsync(sbi => sbi.Id == shippingBoxItemId).ConfigureAwait(false);
            if (shippingBoxItem is not null)
            {
                // Rejoining writes no trailing separator, unlike the append in the main path.
                shippingBoxItem.ScannedSerials = string.Join(_scannedSerialsSeparator, shippingBoxItem.ScannedSerials!.Split(_scannedSerialsSeparator, StringSplitOptions.RemoveEmptyEntries).Where(sn => sn != serialNumber));
                shippingBoxItem.Quantity--;
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            _logger.LogInformation("Removed scanned serial {SerialNumber} from shipping box item ID {ShippingBoxItemId} due to error. Error: {ErrorMessage}", serialNumber, shippingBoxItemId, ex.Message);
            return Error.Failure(description: $"Error persisting scanned items to shipping box item and may affect BVRS pack complete. Please contact the team. Error message: {ex.Message}");
        }
    }

    /// <summary>
    /// Sets a box's attributes. When the box already has plastic-bag attributes and no item carries
    /// them, a separate plastic-bag item is created and carton numbers are regenerated. Finished
    /// orders then get their documents, the boxes are reread and the device's allocation is
    /// overridden.
    /// </summary>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> UpdateShippingBoxBoxAttributesAsync(int shippingBoxId, int boxAttributesId)
    {
        // The config whose `ByChar` is "W" is treated as the plastic bag. If none exists, the
        // normal update path is always taken.
        var plasticBagConfig = await _db.BoxConfigs.FirstOrDefaultAsync(bc => bc.ByChar == "W").ConfigureAwait(false);

        var shippingBox = await _db.ShippingBoxes
            .Include(sb => sb.ShippingBoxItems) // Include to set weight
            .Include(sb => sb.Order).ThenInclude(o => o!.FulfillmentGroups!).ThenInclude(fog => fog.FulfillmentOrderDetails)
            .FirstOrDefaultAsync(sb => sb.Id == shippingBoxId).ConfigureAwait(false);
        if (shippingBox is null
            || shippingBox.Order is null)
        {
            return Error.Failure(description: $"No shipping box or order found for shipping box ID {shippingBoxId}");
        }

        // These args start from the box, and each branch sets `BoxAttributesId` before use.
        var argsFromShippingBox = new SetBoxAttributesArgs(shippingBox);

        // If updating to a plastic bag config that doesn't already exist, we need to split and create a new shipping box item
        // so that the original box DOES NOT contain two plastic bags as process do not expect that and override the carton
        // number of a carton with two shipping box items of different box attributes
        if (plasticBagConfig is not null
            && plasticBagConfig.Id == shippingBox.BoxAttributesId
            && shippingBox.ShippingBoxItems!.Any(sbi => sbi.BoxAttributesId == plasticBagConfig.Id) is false)
        {
            // The branch compares the box's current `BoxAttributesId`, not `boxAttributesId`. The
            // quantity is summed before the plastic-bag item is added, so that item's 1 is not
            // counted.
            var combinedShippingBoxItemQty = shippingBox.ShippingBoxItems!.Sum(sbi => sbi.Quantity);

            // 1. Create new shipping box item for the plastic bag.
            var newShippingBoxItem = new ShippingBoxItem
            {
                ShippingBoxId = shippingBox.Id,
                Quantity = 1, // New shipping boxes will contain either 1 shipping box item (standard carton) or 2 shipping box items (1 standard carton item and 1 plastic bag item)
                                // so quantity will always be 1 for the plastic bag item
                OrderDetailId = shippingBox.ShippingBoxItems!.First().OrderDetailId
            };

            // Adding through the navigation and saving inserts the item and gives it an ID for the
            // manager call. `First()` needs the box to hold at least one item.
            shippingBox.ShippingBoxItems!.Add(newShippingBoxItem);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // 2. Set BoxAttributes for the newly created shipping box item irrespective of whether we're updating
            // the plastic bag or paper box config to avoid a runtime exception
            var argsForPlasticBagItem = new SetBoxAttributesArgs(newShippingBoxItem) { BoxAttributesId = plasticBagConfig.Id };
            // `UseNewHopperScheme` chooses the item manager over the box manager, here and in each
            // attribute update below.
            await (_appSettings.SettingsDto.UseNewHopperScheme ? _shippingBoxItemManager : _shippingBoxManager).SetBoxAttributesAsync(argsForPlasticBagItem).ConfigureAwait(false);

            // 3. Update the carton item BoxAttributes if updating to the plastic bag config OR carton config and combined box quantity is greater
            // than or equal to 50. Else if updating to a carton config and combined shipping box item quantity is under 50, change back to original box config
            argsFromShippingBox.BoxAttributesId = combinedShippingBoxItemQty >= plasticBagConfig.ByQuantity!.Value ? plasticBagConfig.Id : boxAttributesId;
            await (_appSettings.SettingsDto.UseNewHopperScheme ? _shippingBoxItemManager : _shippingBoxManager).SetBoxAttributesAsync(argsFromShippingBox).ConfigureAwait(false);

            // 4. Regenerate the shipping box carton number on update to correct the carton numbers if a box is only updated with a plastic bag
            var allPrevShippingBoxes = shippingBox.Order.FulfillmentGroups!
                .SelectMany(fg => fg.FulfillmentOrderDetails!)
                .SelectMany(fod => fod.Order!.ShippingBoxes!)
                .OrderBy(sb => sb.PackEndDate)
                .ToList();

            foreach (var prevShippingBox in allPrevShippingBoxes)
            {
                await _shippingBoxManager.GenerateShippingBoxCartonNumberAsync(prevShippingBox).ConfigureAwait(false);
            }
        }
        else
        {
            // Normal path: the requested attributes are applied directly, with no extra item.
            argsFromShippingBox.BoxAttributesId = boxAttributesId;

            // Update normally when either updating to a non-plastic bag config OR updating back to the original plastic bag config
            await (_appSettings.SettingsDto.UseNewHopperScheme ? _shippingBoxItemManager : _shippingBoxManager).SetBoxAttributesAsync(argsFromShippingBox).ConfigureAwait(false);
        }

        // Generate the shipping box cartons and packing lists
        var fodGroup = shippingBox.Order.FulfillmentGroups!
            .SelectMany(fg => fg.FulfillmentOrderDetails!)
            .FirstOrDefault(fod => fod!.NumPacked >= fod.QuantityToOrder);
        // Documents are produced only when at least one fulfillment detail of the order has
        // `NumPacked` at least `QuantityToOrder`. The carton number is generated first, then the
        // packing list and two PDF417 labels.
        if (fodGroup is not null)
        {
            await _shippingBoxManager.GenerateShippingBoxCartonNumberAsync(shippingBox).ConfigureAwait(false);
            await _shippingLabelService.GenerateAndStorePackingListPdfAsync(shippingBox, PopulatePackingListShippingBox(shippingBox)).ConfigureAwait(false);
            await _shippingLabelService.GenerateAndStorePdf417SingleShippingLabelPdfAsync(shippingBox).ConfigureAwait(false);
            await _shippingLabelService.GenerateAndStorePdf417ShippingLabelPdfAsync(shippingBox).ConfigureAwait(false);
        }

        // The boxes are reread before the reallocation, so the result reflects only this update.
        var result = await GetExistingShippingBoxesForOrderAsync(shippingBox.OrderId ?? 0).ConfigureAwait(false);

        // Dynamically ensure any orders for the device to the same SKU are re-allocated
        await _fulfillmentService.OverrideDeviceFulfillmentAllocationAsync(shippingBox.StationId, orderId: shippingBox.OrderId).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Deletes a box and its items in one save, then rereads the order's boxes and overrides
    /// allocation for the given device rather than the box's station.
    /// </summary>
    public async Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> DeleteShippingBoxAsync(int deviceId, int shippingBoxId)
    {
        var shippingBox = await _db.ShippingBoxes
            .Include(sb => sb.ShippingBoxItems!)
            .FirstOrDefaultAsync(sb => sb.Id == shippingBoxId).ConfigureAwait(false);
        if (shippingBox is null)
        {
            return Error.Failure(description: $"No shipping box found for shipping box ID {shippingBoxId}");
        }

        // Items are removed explicitly alongside the box, so both deletes go out in the same save.
        _db.ShippingBoxItems.RemoveRange(shippingBox.ShippingBoxItems!);
        _db.ShippingBoxes.Remove(shippingBox);

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // `shippingBox` stays in memory after the delete, so its `OrderId` can still be read.
        var result = await GetExistingShippingBoxesForOrderAsync(shippingBox.OrderId ?? 0).ConfigureAwait(false);

        // Dynamically ensure any orders for the device to the same SKU are re-allocated
        await _fulfillmentService.OverrideDeviceFulfillmentAllocationAsync(deviceId).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Overwrites an item's quantity and serials and replaces that item's scans. The quantity is
    /// not derived from the serial count: quantity 5 with three serials stores both as given. It
    /// returns only the item model and fires no pack-complete callback.
    /// </summary>
    public async Task<ErrorOr<OldOrderMgmtPackingShippingBoxItem>> UpdateShippingBoxItemAsync(int shippingBoxItemId, int quantity, string[] serialNumbers)
    {
        var shippingBoxItem = await _db.ShippingBoxItems
            .Include(sbi => sbi.OrderDetail).ThenInclude(od => od.FulfillmentOrderDetail)
            .Include(sbi => sbi.OrderDetail).ThenInclude(od => od.Scans)
            .FirstOrDefaultAsync(sbi => sbi.Id == shippingBoxItemId).ConfigureAwait(false);
        if (shippingBoxItem is null)
        {
            return Error.Failure(description: $"No shipping box item found for shipping box item ID {shippingBoxItemId}");
        }

        shippingBoxItem.Quantity = quantity;
        // Joined without a trailing separator; the split in the return drops empty entries either
        // way.
        shippingBoxItem.ScannedSerials = string.Join(_scannedSerialsSeparator, serialNumbers);

        // Delete any existing scans from db
        var existingScansForSbi = shippingBoxItem.OrderDetail.Scans.Where(s => s.ShippingBoxItemId == shippingBoxItemId).ToList();
        _db.OrderDetailScans.RemoveRange(existingScansForSbi);

        // Create new order detail scan for each serial number and save
        foreach (var serialNumber in serialNumbers)
        {
            // One scan per serial; duplicate serials in the input become duplicate scans.
            // `ItemNumber` comes from the fulfillment detail's `Sku`.
            shippingBoxItem.OrderDetail.Scans.Add(new OrderDetailScan
            {
                ShippingBoxItemId = shippingBoxItemId,
                Username = "N/A",
                ScanType = "Serial",
                ItemNumber = shippingBoxItem.OrderDetail.FulfillmentOrderDetail!.Sku,
                ItemScannedCode = serialNumber
            });
        }
        // The removals and inserts are saved together in one call.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The model leaves `FulfillmentOrderDetail` unset and takes `Sku` from the order detail's
        // `ItemNumber`.
        return new OldOrderMgmtPackingShippingBoxItem
        {
            Id = shippingBoxItem.Id,
            Quantity = shippingBoxItem.Quantity,
            OrderDetailId = shippingBoxItem.OrderDetailId,
            Sku = shippingBoxItem.OrderDetail.ItemNumber,
            ScannedItems = shippingBoxItem.ScannedSerials!.Split(_scannedSerialsSeparator, StringSplitOptions.RemoveEmptyEntries)
        };
    }
}
