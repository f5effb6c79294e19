/*
 * Adapts the public packing members to the class's internal methods, turns an order into packing
 * or pack-one rows, and keeps box weights, line pack states and the order's packed flag in step
 * with the database through the shared _db context. Internal methods take task-returning
 * callbacks, and AsFunc wraps the callers' synchronous ones. FinalizePackedOrderDetailsAsync and
 * PackShortPicksAsync write line statuses and save them. OrderPackedCompleteAsync then checks
 * boxes against picks, and it marks the order, logs history and raises the callback only on the
 * first call that finds the order complete.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using PackingPrintMessage = CYNOTIA.Mgr.Services.Packing.Models.PackingPrintMessage;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Members the other pieces call but that were not shipped, and the interface members joined to the
/// pieces that write them under another name.
/// </summary>
public partial class OldOrderMgmtPackingService
{
    public Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> CreateShippingBoxAsync(OldOrderMgmtCreateShippingBoxData data, Action<PackingBoxAdded> boxAddedAction) => AddShippingBox(data, boxAddedAction);

    /// <summary>
    /// The box id and device id are passed in swapped order to the internal overload, which takes
    /// the device first.
    /// </summary>
    public Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> ActivateShippingBoxAsync(int shippingBoxId, int deviceId) => GetShippingBoxesAsync(deviceId, shippingBoxId);

    public Task<ErrorOr<List<OldOrderMgmtPackingShippingBox>>> RemoveItemFromShippingBoxAsync(int shippingBoxItemId, int deviceId, Action<FulfillmentPackComplete> packCompleteAction)
        => RemoveOrderShipBox(deviceId, shippingBoxItemId, packCompleteAction);

    /// <summary>
    /// The callbacks go on as task-returning delegates in the order box-complete, pack-complete,
    /// box-added, which differs from this method's parameter order.
    /// </summary>
    public Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> CloseShippingBoxAsync(OldOrderMgmtCloseShippingBoxData data, Action<PackingBoxComplete> boxCompleteAction, Action<PackingBoxAdded> boxAddedAction, Action<FulfillmentPackComplete> packCompleteAction)
        => CloseShippingBoxAsync(data, AsFunc(boxCompleteAction), AsFunc(packCompleteAction), AsFunc(boxAddedAction));

    public Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> CloseAllShippingBoxesAsync(OldOrderMgmtCloseAllShippingBoxesData data, Action<PackingBoxComplete> boxCompleteAction, Action<PackingBoxAdded> boxAddedAction, Action<FulfillmentPackComplete> packCompleteAction)
        => CloseAllShippingBoxes(data, boxCompleteAction, boxAddedAction, packCompleteAction);

    public Task<ErrorOr<List<PackingPrintMessage>>> ReprintPrintMessagesAsync(OldOrderMgmtReprintPrintMessagesData data) => ReprintPrintMessages(data);

    /// <summary>
    /// A null action stays null, so the callee can skip the call. Otherwise the action runs
    /// synchronously and an already completed task is returned.
    /// </summary>
    private static Func<T, Task>? AsFunc<T>(Action<T>? action) => action is null ? null : t => { action(t); return Task.CompletedTask; };

    /// <summary>An order sits in a batch on a cart when it has both a batch and a cart compartment.</summary>
    private static bool OrderBatchedOnCart(OrderHeader order) => order.BatchId != null && order.CartCompartmentId != null;

    /// <summary>One packing row per cart holding lines of the order; one row without a cart when none does.</summary>
    private static IEnumerable<OldOrderMgmtPackingOrder> ParseOrderIntoPackingOrders(OrderHeader order)
    {
        // Lines are grouped by their current cart id, and lines with no cart share a single null
        // entry. For example, lines on carts A, A and B give two rows. An order with no lines
        // would give no carts, so a null cart is added to still produce one row.
        var carts = order.OrderDetails.Select(od => od.CurrentCart).DistinctBy(c => c?.Id).ToList();
        if (carts.Count == 0) carts.Add(null);
        // This is true only when every line carries the same item. An order with no lines counts
        // zero distinct items and gets false.
        var singleSku = order.OrderDetails.Select(od => od.ItemMasterId).Distinct().Count() == 1;
        // Quantities are summed only over lines whose current cart id matches the row's cart, with
        // null matching null. Order-level fields such as the compartment and box count are
        // repeated on each row.
        return carts.Select(cart => new OldOrderMgmtPackingOrder
        {
            OrderId = order.Id,
            OrderNumber = order.OrderNumber,
            CartId = cart?.Id,
            CartLabel = cart?.Label ?? string.Empty,
            CartCompartmentId = order.CartCompartmentId,
            CartCompartment = order.CartCompartment?.CompartmentName ?? string.Empty,
            Quantity = order.OrderDetails.Where(od => od.CurrentCart?.Id == cart?.Id).Sum(od => od.Quantity),
            PickedQuantity = order.OrderDetails.Where(od => od.CurrentCart?.Id == cart?.Id).Sum(od => od.OrderDetailPicks.Sum(p => p.Quantity)),
            IsSingleSku = singleSku,
            IsPackedOrVerified = order.IsPackedOrVerified,
            ShippingBoxCount = order.ShippingBoxes.Count,
        });
    }

    /// <summary>One pack-one entry per line of the order.</summary>
    internal static IEnumerable<PackOneOrder> ParseOrderIntoPackOneOrders(OrderHeader order) =>
        order.OrderDetails.Select(od => new PackOneOrder
        {
            OrderId = order.Id,
            OrderNumber = order.OrderNumber,
            OrderLineId = od.Id,
            BatchId = order.BatchId,
            CartCompartmentId = order.CartCompartmentId,
            CartCompartment = order.CartCompartment?.CompartmentName ?? string.Empty,
            CartLabel = od.CurrentCart?.Label ?? string.Empty,
            ItemId = od.ItemMasterId,
            ItemNumber = od.ItemMaster?.ItemNumber ?? string.Empty,
            ItemDescription = od.ItemMaster?.ItemDescription ?? string.Empty,
            Quantity = od.Quantity,
            PickedQuantity = od.OrderDetailPicks.Sum(p => p.Quantity),
            IsPackedOrVerified = order.IsPackedOrVerified,
        });

    /// <summary>The order's boxes with their items, by box number.</summary>
    private async Task<List<OldOrderMgmtPackingShippingBox>?> GetShippingBoxesAsync(int orderId) =>
        await _db.ShippingBoxes.AsNoTracking()
            .Where(sb => sb.OrderHeaderId == orderId)
            .OrderBy(sb => sb.BoxNumber)
            .Select(sb => new OldOrderMgmtPackingShippingBox
            {
                Id = sb.Id,
                BoxNumber = sb.BoxNumber,
                Label = sb.Label,
                Status = (int)sb.Status,
                Length = sb.Length,
                Width = sb.Width,
                Height = sb.Height,
                Weight = sb.Weight,
                BoxConfigId = sb.BoxAttributesId,
                BoxCode = sb.BoxAttributes != null ? sb.BoxAttributes.BoxCode : string.Empty,
                ShippingBoxItems = sb.ShippingBoxItems.Select(i => new OldOrderMgmtPackingShippingBoxItem
                {
                    Id = i.Id,
                    OrderDetailId = i.OrderDetailId,
                    LineNumber = i.OrderDetail.LineNumber,
                    ItemNumber = i.OrderDetail.ItemMaster.ItemNumber,
                    Quantity = i.Quantity,
                    LotNumber = i.LotNumber,
                    SerialNumber = i.SerialNumber,
                }).ToList(),
            })
            .ToListAsync().ConfigureAwait(false);

    /// <summary>Box weight: the box config's own weight plus quantity times item weight of what the box
    /// holds in the database. A 0.5 box holding 3 items of 2 weighs 6.5.</summary>
    private async Task RecalculateShippingBoxWeightAsync(ShippingBox shippingBox)
    {
        // The loaded navigation's weight is used first. Otherwise the config is read by id. A box
        // with no config weighs 0, and a config id with no matching row also yields 0 from
        // FirstOrDefaultAsync.
        var boxWeight = shippingBox.BoxAttributes?.BoxWeight
            ?? (shippingBox.BoxAttributesId is int configId
                ? await _db.BoxConfigs.Where(bc => bc.Id == configId).Select(bc => bc.BoxWeight).FirstOrDefaultAsync().ConfigureAwait(false)
                : 0m);
        // This reads the items as saved in the database. Items added to the context but not yet
        // saved are not counted.
        var items = await _db.ShippingBoxItems.Where(sbi => sbi.ShippingBoxId == shippingBox.Id)
            .Select(sbi => new { sbi.Quantity, sbi.OrderDetail.ItemMaster.ItemWeight })
            .ToListAsync().ConfigureAwait(false);
        // Only the in-memory entity is changed. Nothing is saved here, so the caller's SaveChanges
        // makes the new weight persist.
        shippingBox.Weight = boxWeight + items.Sum(i => i.Quantity * i.ItemWeight);
    }

    /// <summary>Lines whose picks all sit in closed boxes are finished: packed (or packed short when
    /// fewer were picked than ordered) and off their cart; lines partly in closed boxes are partly
    /// packed.</summary>
    private async Task FinalizePackedOrderDetailsAsync(int orderId)
    {
        // The lines are tracked so the status changes below are saved at the end. The split query
        // loads picks and box items in separate queries instead of one multiplied join.
        var lines = await _db.OrderDetails
            .Include(od => od.OrderDetailPicks)
            .Include(od => od.ShippingBoxItems).ThenInclude(sbi => sbi.ShippingBox)
            .Where(od => od.OrderHeaderId == orderId)
            .AsSplitQuery().ToListAsync().ConfigureAwait(false);
        var now = DateTime.UtcNow;
        foreach (var od in lines)
        {
            var picked = od.OrderDetailPicks.Sum(p => p.Quantity);
            // Only units in boxes with Complete status count as packed. Units in open boxes leave
            // a line as it was.
            var packed = od.ShippingBoxItems.Where(sbi => sbi.ShippingBox.Status == ShippingBoxStatus.Complete).Sum(sbi => sbi.Quantity);
            // A line with nothing in a closed box is left untouched.
            if (packed == 0) continue;
            // Example: 5 picked and 3 in closed boxes gives PartiallyPacked, and the line keeps
            // its cart.
            if (packed < picked)
            {
                od.PackStatus = PackStatus.PartiallyPacked;
                continue;
            }
            foreach (var p in od.OrderDetailPicks) p.PackComplete = true;
            // Packed units now cover the picks. If 5 were ordered and 4 picked, the line becomes
            // PackedWithShortPacks and its Status is not set to Complete.
            od.PackStatus = picked >= od.Quantity ? PackStatus.Packed : PackStatus.PackedWithShortPacks;
            if (picked >= od.Quantity) od.Status = OrderDetailStatus.Complete;
            // The first completion time is kept on repeated runs.
            od.PackingCompletedDateTime ??= now;
            // The cart is copied to PreviousCartId before being cleared, so the last cart stays
            // known. A line already off its cart keeps its earlier PreviousCartId.
            if (od.CurrentCartId != null) od.PreviousCartId = od.CurrentCartId;
            od.CurrentCartId = null;
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>Once an order is packed complete, its lines picked short of the ordered quantity are
    /// finished as packed short and leave their cart.</summary>
    private async Task PackShortPicksAsync(int orderId)
    {
        // Lines already packed short are excluded, so running this again does not rewrite them.
        var lines = await _db.OrderDetails.Include(od => od.OrderDetailPicks)
            .Where(od => od.OrderHeaderId == orderId && od.PackStatus != PackStatus.PackedWithShortPacks)
            .ToListAsync().ConfigureAwait(false);
        // This covers every line picked below its ordered quantity, including lines with no picks
        // at all. For example, 0 picked of 2 ordered is finished here.
        foreach (var od in lines.Where(od => od.OrderDetailPicks.Sum(p => p.Quantity) < od.Quantity))
        {
            od.PackStatus = PackStatus.PackedWithShortPacks;
            // These lines get Status Packed, not Complete.
            od.Status = OrderDetailStatus.Packed;
            od.PackingCompletedDateTime ??= DateTime.UtcNow;
            foreach (var p in od.OrderDetailPicks) p.PackComplete = true;
            if (od.CurrentCartId != null) od.PreviousCartId = od.CurrentCartId;
            od.CurrentCartId = null;
        }
        // All changed lines are saved in one call.
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// This overload lets callers with a synchronous callback reach the device-id overload.
    /// </summary>
    private Task<bool> OrderPackedCompleteAsync(int orderId, int deviceId, Action<FulfillmentPackComplete>? packCompleteAction)
        => OrderPackedCompleteAsync(orderId, deviceId, AsFunc(packCompleteAction));

    private async Task<bool> OrderPackedCompleteAsync(int orderId, int deviceId, Func<FulfillmentPackComplete, Task>? packCompleteAction)
    {
        // The device supplies the name and user for the history entry. An unknown device id still
        // proceeds with an empty name and a null user.
        var device = await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);
        return await OrderPackedCompleteAsync(orderId, device?.Name ?? string.Empty, device?.LastUserName, packCompleteAction).ConfigureAwait(false);
    }

    /// <summary>
    /// The bool result is discarded, so this always reports Success. Note that the updatedBy and
    /// device arguments are passed on in the order device, user.
    /// </summary>
    private async Task<ErrorOr<Success>> OrderPackedComplete(int orderId, string? updatedBy, string device, Action<FulfillmentPackComplete> packCompleteAction)
    {
        await OrderPackedCompleteAsync(orderId, device, updatedBy, AsFunc(packCompleteAction)).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// An order is packed complete when it has boxes, all of them closed, and every picked unit is in
    /// one. The first time it is, the order is marked packed, a history entry is written and the
    /// callback gets the order with its boxes.
    /// </summary>
    private async Task<bool> OrderPackedCompleteAsync(int orderId, string device, string? user, Func<FulfillmentPackComplete, Task>? packCompleteAction)
    {
        // The order is loaded tracked, with everything the check and the callback payload read, so
        // the flag change below is saved with the history entry.
        var order = await _db.OrderHeaders
            .Include(o => o.Client)
            .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
            .Include(o => o.OrderDetails).ThenInclude(od => od.ItemMaster)
            .Include(o => o.ShippingBoxes).ThenInclude(sb => sb.BoxAttributes)
            .Include(o => o.ShippingBoxes).ThenInclude(sb => sb.ShippingBoxItems)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        // A missing order counts as not packed complete.
        if (order is null) return false;

        var boxItems = order.ShippingBoxes.SelectMany(sb => sb.ShippingBoxItems).ToList();
        // Example: one line with 3 picked and box items of 2 and 1, both in Complete boxes, is
        // complete. A single open box, or no boxes at all, makes it not complete, even when
        // nothing was picked.
        var packedComplete = order.ShippingBoxes.Count > 0
            && order.ShippingBoxes.All(sb => sb.Status == ShippingBoxStatus.Complete)
            && order.OrderDetails.All(od => boxItems.Where(i => i.OrderDetailId == od.Id).Sum(i => i.Quantity) >= od.OrderDetailPicks.Sum(p => p.Quantity));
        // An order that is not complete, or already marked, returns the check result without
        // writing anything. Repeat calls therefore never log history or raise the callback twice.
        if (!packedComplete || order.IsPackedOrVerified) return packedComplete;

        order.IsPackedOrVerified = true;
        order.PackedVerifiedDateTime = DateTime.UtcNow;
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PackingComplete,
            OrderNumber = order.OrderNumber,
            Batch = string.Empty,
            Device = device,
            User = user,
            RecordDateTime = DateTime.UtcNow,
            Attributes = order.ExternalId,
            CustomField1 = order.CustomField1,
            CustomField2 = order.CustomField2,
            CustomField3 = order.CustomField3,
            CustomField4 = order.CustomField4,
            CustomField5 = order.CustomField5?.ToString() ?? string.Empty,
        });
        // The flag and history are saved before the callback runs, so a failing callback does not
        // undo them.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (packCompleteAction is not null)
        {
            // The status is packed short if any line was picked below its ordered quantity. Boxes
            // are listed by box number, and each item's line and item number are looked up among
            // the loaded order lines.
            await packCompleteAction(new FulfillmentPackComplete
            {
                PackStatus = order.OrderDetails.Any(od => od.OrderDetailPicks.Sum(p => p.Quantity) < od.Quantity) ? PackStatus.PackedWithShortPacks : PackStatus.Packed,
                OrderNumber = order.OrderNumber,
                HostId = order.ExternalId ?? string.Empty,
                Host = order.ECommerceShop ?? string.Empty,
                SystemDefinedField = order.SystemDefinedField ?? string.Empty,
                ClientCode = order.Client?.Prefix ?? string.Empty,
                CustomField1 = order.CustomField1 ?? string.Empty,
                CustomField2 = order.CustomField2 ?? string.Empty,
                CustomField3 = order.CustomField3 ?? string.Empty,
                CustomField4 = order.CustomField4 ?? string.Empty,
                CustomField5 = order.CustomField5,
                Boxes = order.ShippingBoxes.OrderBy(sb => sb.BoxNumber).Select(sb => new PackingBoxComplete
                {
                    OrderNumber = order.OrderNumber,
                    HostId = order.ExternalId ?? string.Empty,
                    BoxNumber = sb.BoxNumber,
                    Label = sb.Label ?? string.Empty,
                    Device = sb.Device ?? string.Empty,
                    User = sb.User ?? string.Empty,
                    BoxCode = sb.BoxAttributes?.BoxCode ?? string.Empty,
                    BoxWeight = sb.Weight,
                    Items = sb.ShippingBoxItems.Select(sbi => new PackingBoxItem
                    {
                        LineNumber = order.OrderDetails.First(od => od.Id == sbi.OrderDetailId).LineNumber,
                        ItemNumber = order.OrderDetails.First(od => od.Id == sbi.OrderDetailId).ItemMaster.ItemNumber,
                        LotNumber = sbi.LotNumber,
                        SerialNumber = sbi.SerialNumber,
                        Quantity = sbi.Quantity,
                        UOM = sbi.UOM,
                    }).ToList(),
                }).ToList(),
            }).ConfigureAwait(false);
        }
        // True is returned only on the call that marked the order.
        return true;
    }
}
