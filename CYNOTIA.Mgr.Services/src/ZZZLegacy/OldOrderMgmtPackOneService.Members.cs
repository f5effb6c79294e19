/*
 * Implements pack-one handling on ManagerContext: it sets or clears the cart type of orders,
 * splits orders into batches sized by that cart type's compartment count, packs one order into a
 * single completed box, and undoes a packout. Batch creation goes to the new batch service and
 * problem picks to the packing service. The other members shown here edit tracked entities and
 * save them with one SaveChangesAsync per call. A packout is saved first, and only then are the
 * print and host delegates called. Unpacking reverses the packout's line and cart changes, and
 * batch removal also clears the order's batch links.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using RecordPackingProblemPick = CYNOTIA.Mgr.Services.Packing.Models.RecordPackingProblemPick;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.PackOne;

#pragma warning disable CS1591, CS0618

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// The constructor and the interface members of the legacy pack-one service that were not shipped.
/// Pack-one orders carry a pack-one cart type, are batched one per compartment of it
/// (ILegacyNewBatchService) and are packed out one order at a time into one closed box.
/// </summary>
public partial class OldOrderMgmtPackOneService
{
    private readonly ManagerContext _db;
    /// <summary>
    /// Creates each pack-one batch for BatchOrdersAsync.
    /// </summary>
    private readonly ILegacyNewBatchService _newBatchService;
    private readonly IOldOrderMgmtPackingService _packingService;

    public OldOrderMgmtPackOneService(ManagerContext db, ILegacyNewBatchService newBatchService, IOldOrderMgmtPackingService packingService)
    {
        _db = db;
        _newBatchService = newBatchService;
        _packingService = packingService;
    }

    /// <summary>
    /// Calls the packing service's static parser, so both services turn an order into pack-one
    /// entries the same way.
    /// </summary>
    private static IEnumerable<PackOneOrder> ParseOrderIntoPackOneOrders(OrderHeader order) => OldOrderMgmtPackingService.ParseOrderIntoPackOneOrders(order);

    public Task<ErrorOr<IEnumerable<PackOneOrder>>> GetPackOneOrdersByBatchIdAsync(int batchId) => GetPackOneOrders(batchId);

    public async Task<ErrorOr<Success>> AssignOrdersToPackOneCartTypeAsync(int cartTypeId, IEnumerable<int> orderIds)
    {
        // The cart type is checked first, so an unknown id fails with NotFound before any order is
        // loaded. Unassigning skips this check because null needs no lookup.
        if (!await _db.CartTypes.AnyAsync(ct => ct.Id == cartTypeId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Could not find cart type.");
        return await SetCartTypeAsync(orderIds, cartTypeId).ConfigureAwait(false);
    }

    public Task<ErrorOr<Success>> UnassignOrdersFromPackOneCartTypeAsync(IEnumerable<int> orderIds) => SetCartTypeAsync(orderIds, null);

    /// <summary>Orders already in a batch keep their cart type: they are refused as a whole.</summary>
    private async Task<ErrorOr<Success>> SetCartTypeAsync(IEnumerable<int> orderIds, int? cartTypeId)
    {
        // Ids that match no order are ignored, and only a wholly unmatched list gives NotFound.
        // Duplicate ids still load each order once.
        var orders = await _db.OrderHeaders.Where(o => orderIds.Contains(o.Id)).ToListAsync().ConfigureAwait(false);
        if (orders.Count == 0) return Error.NotFound("General.NotFound", "Could not find orders.");
        // All or nothing: if one order is in a batch, the whole set is refused before any change.
        // Three orders with one batched means none changes.
        if (orders.Any(o => o.BatchId != null)) return Error.Conflict("General.Conflict", "Order is already in a batch.");
        orders.ForEach(o => o.CartTypeId = cartTypeId);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<IEnumerable<int>>> BatchOrdersAsync(OldOrderMgmtPackOneBatchOrders data)
    {
        // The compartment count is the batch size. Chunk throws on a size of 0, so an unknown cart
        // type or one without compartments is rejected here.
        var compartments = await _db.CartCompartments.CountAsync(c => c.CartTypeId == data.CartTypeId).ConfigureAwait(false);
        if (compartments == 0) return Error.NotFound("General.NotFound", "Could not find cart type compartments.");
        var batchIds = new List<int>();
        // Duplicates are dropped before chunking. For example, 10 distinct orders and 4
        // compartments give batches of 4, 4 and 2.
        foreach (var chunk in data.OrderIds.Distinct().Chunk(compartments))
        {
            // A missing lock action is replaced with a no-op, so the batch service always receives
            // a delegate.
            var batch = await _newBatchService.CreatePackOneBatchAsync(new LegacyCreatePackOneBatchData(data.CartTypeId, chunk, data.OrderLockAction ?? (_ => { })))
                .ConfigureAwait(false);
            // The first failed batch returns its errors. Batches already created stay as they are,
            // and their ids are not returned.
            if (batch.IsError) return batch.Errors;
            batchIds.Add(batch.Value);
        }
        return batchIds;
    }

    /// <summary>Packs the listed quantities of the order's lines into one new closed box, marks the
    /// lines packed (short when less than ordered went in) and verified, the order packed, then calls
    /// printTrigger with (deviceId, orderId) and hostTrigger. Returns the box id.</summary>
    public async Task<ErrorOr<int>> CompletePackOnePackoutAsync(int userId, int deviceId, PackOneCompletePackout data, Action<int, int> printTrigger, Action<PackOneComplete> hostTrigger)
    {
        // Device and user are read without tracking; only their ids and names are stamped on the
        // box, the lines and the history.
        var device = await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);
        if (device is null) return Error.NotFound("General.NotFound", "Device not found.");
        var user = await _db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);
        if (user is null) return Error.NotFound("General.NotFound", "User not found.");
        // The split query loads the batch, client, boxes, and each line's item, picks and box
        // items. Validation, the box weight and the host message all need them.
        var order = await _db.OrderHeaders
            .Include(o => o.Batch).Include(o => o.Client).Include(o => o.ShippingBoxes)
            .Include(o => o.OrderDetails).ThenInclude(od => od.ItemMaster)
            .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
            .Include(o => o.OrderDetails).ThenInclude(od => od.ShippingBoxItems)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == data.OrderId).ConfigureAwait(false);
        if (order is null) return Error.NotFound("General.NotFound", "Order not found.");
        // A packed order is refused, so a packout runs at most once until the order is unpacked.
        if (order.IsPackedOrVerified) return Error.Conflict("General.Conflict", "Order is already packed.");

        var lines = order.OrderDetails.ToDictionary(od => od.Id);
        // The quantity already boxed per line is summed from existing box items before the new box
        // is added.
        var packedBefore = order.OrderDetails.ToDictionary(od => od.Id, od => od.ShippingBoxItems.Sum(i => i.Quantity));
        // Details are grouped per line, so several details for one line are checked together. With
        // 5 picked, 2 boxed before and details of 2 and 2, 2 + 4 > 5 fails.
        foreach (var line in data.Details.GroupBy(d => d.OrderLineId))
        {
            if (!lines.TryGetValue(line.Key, out var od)) return Error.NotFound("General.NotFound", "Order line not found.");
            var toPack = line.Sum(d => d.Qty);
            // Each detail must be positive, and boxed plus new may not pass the picked total.
            // Lines absent from the details are not checked.
            if (line.Any(d => d.Qty <= 0) || packedBefore[od.Id] + toPack > od.OrderDetailPicks.Sum(p => p.Quantity))
                return Error.Validation("General.Validation", $"Invalid quantity to pack ({toPack}).");
        }

        // The config is read only when an id is given. An unknown id leaves config null, so
        // unspecified sizes fall back to 0.
        var config = data.BoxConfigId is int configId ? await _db.BoxConfigs.AsNoTracking().FirstOrDefaultAsync(b => b.Id == configId).ConfigureAwait(false) : null;
        // The new box takes the order's highest box number plus one, starting at 1 for an order
        // without boxes; boxes 1 and 3 give 4.
        var boxNumber = order.ShippingBoxes.Select(sb => sb.BoxNumber).DefaultIfEmpty(0).Max() + 1;
        // Without a recorded LPN, the label is the order number plus a three-digit box number, so
        // box 2 gives "-002". Without an explicit weight, the weight is the box weight plus Qty
        // times item weight per detail, e.g. 0.5 + 3 x 0.2 = 1.1.
        var box = new ShippingBox
        {
            OrderHeaderId = order.Id,
            BoxNumber = boxNumber,
            Label = string.IsNullOrWhiteSpace(data.RecordedLpn) ? $"{order.OrderNumber}-{boxNumber:000}" : data.RecordedLpn,
            Status = ShippingBoxStatus.Complete,
            BoxAttributesId = config?.Id,
            Length = data.ShippingBoxLength ?? config?.Length ?? 0m,
            Width = data.ShippingBoxWidth ?? config?.Width ?? 0m,
            Height = data.ShippingBoxHeight ?? config?.Height ?? 0m,
            Weight = data.ShippingBoxWeight ?? (config?.BoxWeight ?? 0m) + data.Details.Sum(d => d.Qty * lines[d.OrderLineId].ItemMaster.ItemWeight),
            Device = device.Name,
            User = user.UserName,
            CreatedSource = "PackOne",
        };
        // One box item is added per detail, not per line, so two details for one line make two
        // items. UOM is copied from the line.
        foreach (var d in data.Details)
            box.ShippingBoxItems.Add(new ShippingBoxItem { OrderDetailId = d.OrderLineId, Quantity = d.Qty, LotNumber = d.LotNumber, SerialNumber = d.SerialNumber, UOM = lines[d.OrderLineId].UnitOfMeasure });
        // Adding through the DbSet tracks the box with its items, so they save together with the
        // line edits below.
        _db.ShippingBoxes.Add(box);

        // One timestamp is shared by all lines and the order.
        var now = DateTime.UtcNow;
        // Every line is marked packed and verified, including lines with no detail in this
        // packout. A line is Packed only when its boxed total reaches the ordered quantity; 3 of 5
        // gives PackedWithShortPacks.
        foreach (var od in order.OrderDetails)
        {
            var packed = packedBefore[od.Id] + data.Details.Where(d => d.OrderLineId == od.Id).Sum(d => d.Qty);
            od.PackStatus = packed >= od.Quantity ? PackStatus.Packed : PackStatus.PackedWithShortPacks;
            od.Status = OrderDetailStatus.Packed;
            od.VerifyStatus = OrderDetailVerifyStatus.Verified;
            od.VerifiedUserId = user.Id;
            od.PackedBy = user.UserName;
            od.PackingCompletedDateTime = now;
            foreach (var p in od.OrderDetailPicks) p.PackComplete = true;
            // The current cart moves to PreviousCartId so UnpackAsync can restore it. A line
            // already off a cart keeps its earlier PreviousCartId.
            if (od.CurrentCartId != null) od.PreviousCartId = od.CurrentCartId;
            od.CurrentCartId = null;
        }
        order.IsPackedOrVerified = true;
        order.PackedVerifiedDateTime = now;
        // The history entry is added before the save, so it commits with the packout.
        _db.HistoryLogs.Add(History(order, HistoryLogRecordType.PackOne, device.Name, user.UserName, box.Label));
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The delegates run only after the save succeeds, and if one throws, the packout stays
        // saved.
        printTrigger(deviceId, order.Id);
        // The item fields of the host message come from the line with the lowest line number.
        var first = order.OrderDetails.OrderBy(od => od.LineNumber).First();
        // RequestedQty sums the ordered quantity of all lines, while PickedQty sums only this
        // packout's details. Status is Packed only if every line reached its ordered quantity.
        hostTrigger(new PackOneComplete
        {
            OrderNumber = order.OrderNumber,
            BatchName = order.Batch?.Name ?? string.Empty,
            Item = first.ItemMaster.ItemNumber,
            ItemDescription = first.ItemMaster.ItemDescription ?? string.Empty,
            RequestedQty = order.OrderDetails.Sum(od => od.Quantity),
            PickedQty = data.Details.Sum(d => d.Qty),
            UserId = user.UserName,
            Device = device.Name,
            HostId = order.ExternalId ?? string.Empty,
            Host = order.ECommerceShop ?? string.Empty,
            SystemDefinedField = order.SystemDefinedField ?? string.Empty,
            Status = (int)(order.OrderDetails.All(od => od.PackStatus == PackStatus.Packed) ? PackStatus.Packed : PackStatus.PackedWithShortPacks),
            PickCompletes = order.OrderDetails.Select(od => new PickComplete
            {
                LineNumber = od.LineNumber,
                ItemNumber = od.ItemMaster.ItemNumber,
                OrderNumber = order.OrderNumber,
                Quantity = od.OrderDetailPicks.Sum(p => p.Quantity),
                UOM = od.UnitOfMeasure,
                BatchName = order.Batch?.Name,
                UserId = user.UserName,
            }).ToList(),
            CustomField1 = order.CustomField1,
            CustomField2 = order.CustomField2,
            CustomField3 = order.CustomField3,
            CustomField4 = order.CustomField4,
            CustomField5 = order.CustomField5,
            RecordedLPN = data.RecordedLpn ?? string.Empty,
            ClientCode = order.Client?.Prefix ?? string.Empty,
        });
        // SaveChangesAsync fills in the generated key, so this returns the stored box id.
        return box.Id;
    }

    /// <summary>Undoes a packout when the user's group allows order unpacking. Returns the order id.</summary>
    public async Task<ErrorOr<int>> UnverifyPackOneOrderAsync(int userId, int orderId)
    {
        // The group's pack-one settings are loaded for the permission check. A user with no group
        // fails the != true test and is refused as forbidden.
        var user = await _db.Users.AsNoTracking().Include(u => u.UserGroup).ThenInclude(g => g!.PackOneSettings).FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);
        if (user is null) return Error.NotFound("General.NotFound", "User not found.");
        if (user.UserGroup?.PackOneSettings.AllowOrderUnpacking != true) return Error.Forbidden("General.Forbidden", "User group does not allow unpacking orders.");
        // With removeFromBatch false, the order must be packed and it stays in its batch.
        return await UnpackAsync(orderId, user.UserName, removeFromBatch: false).ConfigureAwait(false);
    }

    /// <summary>Unpacks the order if it was packed and takes it out of its batch, when the user's group
    /// allows batch removal. Returns the order id.</summary>
    public async Task<ErrorOr<int>> UnPackOrderForBatchRemoval(int userId, int orderId)
    {
        var user = await _db.Users.AsNoTracking().Include(u => u.UserGroup).ThenInclude(g => g!.PackOneSettings).FirstOrDefaultAsync(u => u.Id == userId).ConfigureAwait(false);
        if (user is null) return Error.NotFound("General.NotFound", "User not found.");
        if (user.UserGroup?.PackOneSettings.AllowBatchRemoval != true) return Error.Forbidden("General.Forbidden", "User group does not allow removing orders from a batch.");
        // Batch removal goes ahead even for an unpacked order, because UnpackAsync skips the
        // packed check in this mode.
        return await UnpackAsync(orderId, user.UserName, removeFromBatch: true).ConfigureAwait(false);
    }

    private async Task<ErrorOr<int>> UnpackAsync(int orderId, string userName, bool removeFromBatch)
    {
        // Boxes with their items and lines with their picks are loaded so they can be deleted or
        // reset below.
        var order = await _db.OrderHeaders
            .Include(o => o.Batch)
            .Include(o => o.ShippingBoxes).ThenInclude(sb => sb.ShippingBoxItems)
            .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null) return Error.NotFound("General.NotFound", "Order not found.");
        // Only plain unpacking requires a packed order; batch removal works either way.
        if (!order.IsPackedOrVerified && !removeFromBatch) return Error.Conflict("General.Conflict", "Order is not packed.");

        // Every box of the order is deleted with its items, not only the pack-one box.
        _db.ShippingBoxItems.RemoveRange(order.ShippingBoxes.SelectMany(sb => sb.ShippingBoxItems));
        _db.ShippingBoxes.RemoveRange(order.ShippingBoxes);
        foreach (var od in order.OrderDetails)
        {
            od.PackStatus = PackStatus.NotPacked;
            od.Status = OrderDetailStatus.InProcess;
            od.VerifyStatus = OrderDetailVerifyStatus.Unverified;
            od.VerifiedUserId = null;
            od.PackedBy = null;
            od.PackingCompletedDateTime = null;
            foreach (var p in od.OrderDetailPicks) p.PackComplete = false;
            // The cart saved at packout is restored only when the line is off a cart, which
            // reverses the move in CompletePackOnePackoutAsync.
            if (od.CurrentCartId == null && od.PreviousCartId != null)
            {
                od.CurrentCartId = od.PreviousCartId;
                od.PreviousCartId = null;
            }
        }
        order.IsPackedOrVerified = false;
        order.PackedVerifiedDateTime = null;
        // The history entry is built before BatchId is cleared, and it reads the batch name from
        // the loaded navigation, so the log names the batch the order left.
        _db.HistoryLogs.Add(History(order, removeFromBatch ? HistoryLogRecordType.RemoveFromBatch : HistoryLogRecordType.ResetPacks, string.Empty, userName, null));
        if (removeFromBatch)
        {
            // Clearing BatchId lets SetCartTypeAsync accept the order again, and compartment, lock
            // and verify flags are reset with it.
            order.BatchId = null;
            order.CartCompartmentId = null;
            order.OrderLock = false;
            order.ChaosVerify = false;
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return order.Id;
    }

    /// <summary>Recorded as a packing problem pick by the device's last user (IOldOrderMgmtPackingService).</summary>
    public async Task<ErrorOr<OldOrderMgmtPackingGetShippingBoxesResponse>> RecordPackOneProblemPickAsync(int deviceId, int lineId, int pickedQty, int quantity, int reasonCodeId, string notes, Action<FulfillmentPackComplete> packCompleteAction)
    {
        // The user is the one whose name matches the device's LastUserName. An unknown device or
        // an unmatched name gives 0.
        var userId = await _db.Devices.Where(d => d.Id == deviceId)
            .Select(d => _db.Users.Where(u => u.UserName == d.LastUserName).Select(u => u.Id).FirstOrDefault())
            .FirstOrDefaultAsync().ConfigureAwait(false);
        // The packing service records the problem pick, and its result is returned unchanged.
        return await _packingService.RecordPackingProblemPickAsync(new RecordPackingProblemPick
        {
            DeviceId = deviceId, UserId = userId, LineId = lineId, PickedQuantity = pickedQty, Quantity = quantity, ReasonCodeId = reasonCodeId, Notes = notes,
        }, packCompleteAction).ConfigureAwait(false);
    }

    /// <summary>
    /// Shared by packout and unpack. RecordDateTime is taken when this is called, apart from the
    /// packout's own timestamp.
    /// </summary>
    private static HistoryLog History(OrderHeader order, HistoryLogRecordType type, string device, string? user, string? boxLabel) => new()
    {
        Type = type,
        OrderNumber = order.OrderNumber,
        Batch = order.Batch?.Name ?? string.Empty,
        BoxLabel = boxLabel,
        Device = device,
        User = user,
        RecordDateTime = DateTime.UtcNow,
        Attributes = order.ExternalId,
        CustomField1 = order.CustomField1,
        CustomField2 = order.CustomField2,
        CustomField3 = order.CustomField3,
        CustomField4 = order.CustomField4,
        CustomField5 = order.CustomField5?.ToString() ?? string.Empty,
    };
}
