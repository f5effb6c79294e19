/*
 * Carries out manual changes to orders in the legacy order model through an EF Core context: hold
 * and release, splitting lines off to new orders, duplicating a line, turning eaches into cases,
 * resetting in-process state or picks, setting custom fields and deleting orders, plus overloads
 * that forward to shared implementations. Most operations load the order with the navigations they
 * change, edit the tracked entities, queue a HistoryLog row through AddHistory and save once at
 * the end. Callers pass callbacks that receive the affected order ids or the new order numbers.
 * The split paths share LoadForSplitAsync, CopyLine and SplitOffAsync.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// The constructor, the interface members called in another form by the pieces (AddOrderAsync,
/// CompleteOrderAsync, RemoveFromBatchAsync, RemoveFromCellBatchAsync) and the members of
/// ILegacyOrderHeaderService that no shipped piece holds.
/// </summary>
public partial class LegacyOrderHeaderService(ManagerContext db, IAppSettingsService appSettingsService, ILegacyAllocationService allocationService, ILegacyLocationService locationService, ILogger<LegacyOrderHeaderService> logger)
{
    private readonly ManagerContext _db = db;
    private readonly IAppSettingsService _appSettingsService = appSettingsService;
    private readonly ILegacyAllocationService _allocationService = allocationService;
    private readonly ILegacyLocationService _locationService = locationService;
    private readonly ILogger<LegacyOrderHeaderService> _logger = logger;

    /// <summary>
    /// The synchronous trigger is wrapped in a delegate that calls it with the new id and returns a
    /// completed task. A null trigger stays null rather than becoming an empty delegate.
    /// </summary>
    public Task<LegacyImportResponse> AddOrderAsync(LegacyImportOrderHeader order, Action<int>? orderCreateHostTrigger = null) =>
        UploadOrderAsync(order, orderCreateHostTrigger == null ? null : id => { orderCreateHostTrigger(id); return Task.CompletedTask; });

    /// <summary>
    /// CompleteOrder takes the order-complete action before the pick-complete action, the reverse
    /// of this signature, so the two swap places in the call.
    /// </summary>
    public Task CompleteOrderAsync(int id, Action<PickComplete> pickCompleteAction, Action<OrderComplete> orderCompleteAction) =>
        CompleteOrder(id, orderCompleteAction, pickCompleteAction);

    public Task CompleteOrderAsync(int id, string users, Action<PickComplete> pickCompleteAction, Action<OrderComplete> orderCompleteAction) =>
        CompleteOrder(id, orderCompleteAction, pickCompleteAction, users);

    /// <summary>
    /// Forwards with an empty user, and raiseBatchComplete keeps its default of true.
    /// </summary>
    public Task<bool> RemoveFromBatchAsync(int id, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction) =>
        RemoveFromBatchAsync(id, string.Empty, orderLockAction, completeBatchAction);

    public Task<bool> RemoveFromBatchAsync(int id, string user, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction, bool raiseBatchComplete = true) =>
        AdvanceOrderAsync(id, raiseBatchComplete, user, orderLockAction, completeBatchAction);

    public Task<ILegacyServiceResponse> RemoveFromCellBatchAsync(int id, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction) =>
        RemoveOrderFromChaosAsync(id, orderLockAction, completeBatchAction);

    public Task SetOrderHoldAsync(int orderHeaderid) => SetOrderHoldAsync(orderHeaderid, string.Empty);

    /// <summary>Puts the order on hold unless it is complete or already held.</summary>
    public async Task SetOrderHoldAsync(int orderHeaderid, string user)
    {
        // The batch is loaded only so AddHistory can record its name.
        var order = await _db.OrderHeaders.Include(o => o.Batch).FirstOrDefaultAsync(o => o.Id == orderHeaderid).ConfigureAwait(false);
        // A missing, complete or already held order returns without saving and without any signal,
        // so a caller can't tell a no-op from a hold.
        if (order == null || order.OrderStatus == LegacyOrderStatus.Complete || order.OrderStatus == LegacyOrderStatus.Hold) return;

        order.OrderStatus = LegacyOrderStatus.Hold;
        AddHistory(order, HistoryLogRecordType.OrderHold, user);
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    public Task SetOrderReleaseAsync(int orderHeaderId) => SetOrderReleaseAsync(orderHeaderId, string.Empty);

    /// <summary>Sets a held order back to available; an order that is not held is left as it is.</summary>
    public async Task SetOrderReleaseAsync(int orderHeaderId, string user)
    {
        var order = await _db.OrderHeaders.Include(o => o.Batch).FirstOrDefaultAsync(o => o.Id == orderHeaderId).ConfigureAwait(false);
        if (order == null || order.OrderStatus != LegacyOrderStatus.Hold) return;

        // The order always becomes available; whatever status it had before the hold is not
        // restored.
        order.OrderStatus = LegacyOrderStatus.Available;
        AddHistory(order, HistoryLogRecordType.OrderRelease, user);
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Moves lines to new orders named after the order ("SO-1-1", "SO-1-2" ...): UnknownLines the
    /// lines sent to the unknown location, ShortPickedLines the unpicked rest of short-picked lines
    /// (a partly picked line keeps its picked quantity), Zones one order per further pick zone.
    /// False when the order is missing, being picked, or nothing (or everything) would move.
    /// </summary>
    public async Task<bool> SplitOrderAsync(int orderHeaderId, LegacySplitOrderMethod method, Action<OrderSplit> orderSplitAction)
    {
        // A pick-active line makes LoadForSplitAsync return null, so that case returns false like
        // a missing order.
        var order = await LoadForSplitAsync(orderHeaderId).ConfigureAwait(false);
        if (order == null) return false;

        List<List<OrderDetail>> groups;
        switch (method)
        {
            case LegacySplitOrderMethod.UnknownLines:
                var unknownId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
                // Only lines whose pick location is the unknown location move. If there are none,
                // SplitOffAsync refuses the empty group.
                groups = [order.OrderDetails.Where(od => od.PickLocationId == unknownId).ToList()];
                break;
            case LegacySplitOrderMethod.ShortPickedLines:
                // A line is short when its picks add up to less than its quantity. A line with no
                // picks counts as short and moves whole.
                var shortLines = order.OrderDetails.Where(od => od.OrderDetailPicks.Sum(p => p.Quantity) < od.Quantity).ToList();
                var rest = new List<OrderDetail>();
                foreach (var od in shortLines)
                {
                    var picked = od.OrderDetailPicks.Sum(p => p.Quantity);
                    if (picked == 0) { rest.Add(od); continue; }
                    // Example: quantity 10 with picks of 3 and 2 leaves the line at 5, and a copy
                    // of 5 with no picks moves to the new order. The copy has Id 0, so
                    // SplitOffAsync treats it as new and doesn't count it as one of the order's
                    // lines.
                    var copy = CopyLine(od);
                    copy.Quantity = od.Quantity - picked;
                    od.Quantity = picked;
                    rest.Add(copy);
                }
                groups = [rest];
                break;
            case LegacySplitOrderMethod.Zones:
                // Lines are grouped by their pick location's zone id and sorted; the first group
                // stays and each further zone becomes its own order. Null sorts first, so lines
                // with no location or zone always stay. Example: zones null, 3 and 7 give two new
                // orders, for 3 and 7; a single zone leaves no group and the split is refused.
                groups = order.OrderDetails.GroupBy(od => od.PickLocation?.ZoneId).OrderBy(g => g.Key).Skip(1).Select(g => g.ToList()).ToList();
                break;
            default:
                return false;
        }

        return await SplitOffAsync(order, groups, orderSplitAction).ConfigureAwait(false);
    }

    /// <summary>Moves the lines of the given items to one new order (see SplitOrderAsync).</summary>
    public async Task<bool> SplitOrderByItemsAsync(int orderHeaderId, IEnumerable<int> itemMasterIds, Action<OrderSplit> orderSplitAction)
    {
        var order = await LoadForSplitAsync(orderHeaderId).ConfigureAwait(false);
        if (order == null) return false;

        var ids = itemMasterIds.ToHashSet();
        // An item that isn't on the order adds nothing. If none of the items are on the order,
        // SplitOffAsync refuses the empty group.
        return await SplitOffAsync(order, [order.OrderDetails.Where(od => ids.Contains(od.ItemMasterId)).ToList()], orderSplitAction).ConfigureAwait(false);
    }

    /// <summary>Adds a copy of the line to its order; null when the line doesn't exist.</summary>
    public async Task<OrderDetail?> DuplicateOrderLineAsync(int orderLineId)
    {
        // The line is loaded without its picks, and CopyLine copies only the line's definition, so
        // the copy starts unpicked with the same line number.
        var line = await _db.OrderDetails.FirstOrDefaultAsync(od => od.Id == orderLineId).ConfigureAwait(false);
        if (line == null) return null;

        var copy = CopyLine(line);
        // CopyLine leaves the order unset, so it is set here by id; the split and case paths
        // attach copies through a collection instead.
        copy.OrderHeaderId = line.OrderHeaderId;
        _db.OrderDetails.Add(copy);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return copy;
    }

    /// <summary>
    /// Turns the whole cases in each eaches line into a case line of the same line number (added to
    /// one already there); the eaches left over stay on the line, a line left with none goes.
    /// </summary>
    public async Task ConvertEachesToCasesAsync(int orderId)
    {
        var order = await _db.OrderHeaders.Include(o => o.OrderDetails).ThenInclude(od => od.ItemMaster)
            .FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order == null) return;

        // The lines are copied to a list first because case lines are added to the same collection
        // inside the loop. CaseQuantity above zero rules out null and zero, so the division below
        // can't divide by zero.
        foreach (var od in order.OrderDetails.Where(od => od.UnitOfMeasure == UOM.Each && od.ItemMaster.CaseQuantity > 0).ToList())
        {
            int caseQty = od.ItemMaster.CaseQuantity!.Value;
            // Integer division gives the whole cases. Example: 25 eaches with a case of 12 give 2
            // cases and leave 1 each. With 24 the line drops to 0 and is removed; with 11, cases
            // is 0 and the line is skipped.
            int cases = od.Quantity / caseQty;
            if (cases == 0) continue;

            // An existing case line for the same item and line number takes the cases. Otherwise a
            // copy of the eaches line is made with quantity 0, so the addition below serves both
            // branches.
            var caseLine = order.OrderDetails.FirstOrDefault(c => c.UnitOfMeasure == UOM.Case && c.ItemMasterId == od.ItemMasterId && c.LineNumber == od.LineNumber);
            if (caseLine == null)
            {
                caseLine = CopyLine(od);
                caseLine.UnitOfMeasure = UOM.Case;
                caseLine.Quantity = 0;
                order.OrderDetails.Add(caseLine);
            }

            caseLine.Quantity += cases;
            od.Quantity -= cases * caseQty;
            if (od.Quantity == 0) _db.OrderDetails.Remove(od);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    public Task ResetInProcessAsync(int id, Action<IEnumerable<int>> orderLockAction) => ResetInProcessAsync(id, string.Empty, orderLockAction);

    /// <summary>
    /// Frees an order left in process (a device dropped it): the active flags go, lines in process
    /// and the order go back to available, picks stay. Unlocks the order.
    /// </summary>
    public async Task ResetInProcessAsync(int id, string user, Action<IEnumerable<int>> orderLockAction)
    {
        var order = await _db.OrderHeaders.Include(o => o.Batch).Include(o => o.OrderDetails).FirstOrDefaultAsync(o => o.Id == id).ConfigureAwait(false);
        if (order == null) return;

        // Picks are left in place, so the lines keep what was already picked.
        foreach (var od in order.OrderDetails)
        {
            od.PickActive = false;
            od.PackActive = false;
            if (od.Status == OrderDetailStatus.InProcess) od.Status = OrderDetailStatus.Available;
        }

        // Only an in-process order is reset; a held or complete order keeps its status, but the
        // lock is cleared in every case.
        if (order.OrderStatus == LegacyOrderStatus.InProcess)
        {
            order.OrderStatus = LegacyOrderStatus.Available;
            order.InProcessDateTime = null;
        }

        order.OrderLock = false;
        // The callback gets the order's id as a one-element collection before the save.
        orderLockAction([order.Id]);
        AddHistory(order, HistoryLogRecordType.ResetInProcess, user);
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    public Task<bool> ResetPicksAsync(int id, Action<IEnumerable<int>> orderLockAction) => ResetPicksAsync(id, string.Empty, orderLockAction);

    public Task<bool> ResetPicksAsync(int id, string user, Action<IEnumerable<int>> orderLockAction) => ResetPicksCoreAsync(id, user, null, orderLockAction);

    public Task<bool> ResetPicksAsync(int id, string user, IEnumerable<int> lineIds, Action<IEnumerable<int>> orderLockAction) =>
        ResetPicksCoreAsync(id, user, lineIds.ToHashSet(), orderLockAction);

    /// <summary>
    /// The public order is value then field; the core takes field then value.
    /// </summary>
    public Task<ErrorOr<Success>> SetCustomFieldAsync(int orderId, string value, string customField) => SetCustomFieldValueAsync(orderId, customField, value);

    public Task<ErrorOr<Success>> ClearCustomFieldAsync(int orderId, string customField) => SetCustomFieldValueAsync(orderId, customField, null);

    public Task<ErrorOr<Success>> DeleteAsync(IEnumerable<int> orderIds, string? deletedBy = null, bool writeHistoryLog = true) =>
        DeleteOrderHeadersCoreAsync(orderIds, deletedBy, writeHistoryLog);

    /// <summary>
    /// Removes the picks of the order's lines (or of the given lines) and sets them back to
    /// available; refused (false) while a line is being picked. Unlocks the order.
    /// </summary>
    private async Task<bool> ResetPicksCoreAsync(int id, string user, HashSet<int>? lineIds, Action<IEnumerable<int>> orderLockAction)
    {
        var order = await _db.OrderHeaders
            .Include(oh => oh.Batch)
            .Include(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
            .FirstOrDefaultAsync(oh => oh.Id == id).ConfigureAwait(false);
        // Refused when any line of the order is pick-active, even a line outside lineIds.
        if (order == null || order.OrderDetails.Any(od => od.PickActive)) return false;

        // A null set means every line; ids that aren't lines of this order are ignored.
        foreach (var od in order.OrderDetails.Where(od => lineIds == null || lineIds.Contains(od.Id)))
        {
            // The picks are removed, but the line's lot/serial rows stay.
            _db.OrderDetailPicks.RemoveRange(od.OrderDetailPicks);
            od.Status = OrderDetailStatus.Available;
            od.PickStatus = default;
            od.PickedBy = null;
            od.PickingStartedDateTime = null;
            od.PickingCompletedDateTime = null;
        }

        // The order goes back to available whatever its status, even when only some lines were
        // reset.
        order.OrderStatus = LegacyOrderStatus.Available;
        order.InProcessDateTime = null;
        order.CompletedDateTime = null;
        order.OrderLock = false;
        orderLockAction([order.Id]);
        AddHistory(order, HistoryLogRecordType.ResetPicks, user);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return true;
    }

    private async Task<ErrorOr<Success>> SetCustomFieldValueAsync(int orderId, string customField, string? value)
    {
        var order = await _db.OrderHeaders.FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order == null) return Error.NotFound("General.NotFound", "Can't find order.");

        // customField holds an action name, setCustomFieldN or clearCustomFieldN for N from 1 to
        // 4, and both forms write the given value. Any other name changes nothing but still saves
        // and returns success, and CustomField5 can't be reached here.
        switch (customField)
        {
            case "setCustomField1" or "clearCustomField1": order.CustomField1 = value; break;
            case "setCustomField2" or "clearCustomField2": order.CustomField2 = value; break;
            case "setCustomField3" or "clearCustomField3": order.CustomField3 = value; break;
            case "setCustomField4" or "clearCustomField4": order.CustomField4 = value; break;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>Deletes the orders with their lines, picks, lot/serial rows and shipping boxes.</summary>
    private async Task<ErrorOr<Success>> DeleteOrderHeadersCoreAsync(IEnumerable<int> orderIds, string? deletedBy, bool writeHistoryLog)
    {
        // Ids are de-duplicated so the count check compares unique ids. Example: ids 4, 4 and 9
        // with only 4 present give 2 against 1, so NotFound is returned and nothing is deleted.
        var ids = orderIds.Distinct().ToList();
        // Split queries load the child collections separately, avoiding one join that would repeat
        // each order row for every combination of children.
        var orders = await _db.OrderHeaders
            .Include(o => o.Batch)
            .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
            .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailLotSerials)
            .Include(o => o.ShippingBoxes).ThenInclude(sb => sb.ShippingBoxItems)
            .AsSplitQuery()
            .Where(o => ids.Contains(o.Id))
            .ToListAsync().ConfigureAwait(false);
        if (orders.Count != ids.Count) return Error.NotFound("General.NotFound", "Could not find order.");

        foreach (var order in orders)
        {
            // Box items, boxes, picks, lot/serial rows and lines are each marked for removal
            // explicitly. All the deletions go to the database in the single save below.
            _db.ShippingBoxItems.RemoveRange(order.ShippingBoxes.SelectMany(sb => sb.ShippingBoxItems));
            _db.ShippingBoxes.RemoveRange(order.ShippingBoxes);
            _db.OrderDetailPicks.RemoveRange(order.OrderDetails.SelectMany(od => od.OrderDetailPicks));
            _db.OrderDetailLotSerials.RemoveRange(order.OrderDetails.SelectMany(od => od.OrderDetailLotSerials));
            _db.OrderDetails.RemoveRange(order.OrderDetails);
            _db.OrderHeaders.Remove(order);
            // AddHistory reads the order number, batch name and external id from the removed
            // entity, which are still in memory.
            if (writeHistoryLog) AddHistory(order, HistoryLogRecordType.OrderDeleted, deletedBy);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>Takes back what a failed import had already added or saved.</summary>
    private async Task RemoveChangesAsync(LegacyCreatedObjects createdObjects)
    {
        // Each created object is marked deleted, from the lines up to the batch, and a single save
        // sends the removals. A null header or batch is skipped.
        _db.OrderDetails.RemoveRange(createdObjects.OrderDetails);
        if (createdObjects.OrderHeader != null) _db.OrderHeaders.Remove(createdObjects.OrderHeader);
        _db.ItemMetadata.RemoveRange(createdObjects.Metadata);
        _db.ItemAliases.RemoveRange(createdObjects.Alises);
        _db.ItemMasters.RemoveRange(createdObjects.Items);
        _db.Locations.RemoveRange(createdObjects.Locations);
        _db.Zones.RemoveRange(createdObjects.Zones);
        _db.Areas.RemoveRange(createdObjects.Areas);
        if (createdObjects.Batch != null) _db.Batches.Remove(createdObjects.Batch);
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Logs the whole exception and returns the message of the innermost exception, so callers see
    /// the root error rather than a wrapper's message.
    /// </summary>
    private string HandleException(Exception ex)
    {
        _logger.LogError(ex, "Error saving legacy order");
        return ex.GetBaseException().Message;
    }

    /// <summary>
    /// Loads the lines with their picks and their pick locations' zones, which the split filters
    /// and SplitOffAsync read. The filter makes the result null when any line is pick-active.
    /// </summary>
    private Task<OrderHeader?> LoadForSplitAsync(int orderHeaderId) =>
        _db.OrderHeaders
            .Include(o => o.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
            .Include(o => o.OrderDetails).ThenInclude(od => od.PickLocation).ThenInclude(l => l!.Zone)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == orderHeaderId && !o.OrderDetails.Any(od => od.PickActive));

    /// <summary>
    /// Puts each group of lines on a new order copied from the order; a line not yet on an order
    /// (a copy) is added. Refused when a group is empty or the order would keep no line.
    /// </summary>
    private async Task<bool> SplitOffAsync(OrderHeader order, List<List<OrderDetail>> groups, Action<OrderSplit> orderSplitAction)
    {
        // These are the ids of existing lines that will move. Copies with Id 0 are left out, so
        // copies never make the order look emptied.
        var moving = groups.SelectMany(g => g).Where(od => od.Id != 0).Select(od => od.Id).ToHashSet();
        // Refused when there are no groups, a group is empty, or every existing line would move.
        // Example: an order of 3 lines split by items covering all 3 returns false, and nothing is
        // saved.
        if (groups.Count == 0 || groups.Any(g => g.Count == 0) || order.OrderDetails.All(od => moving.Contains(od.Id))) return false;

        var created = new List<OrderHeader>();
        var suffix = 1;
        foreach (var group in groups)
        {
            string number;
            // Numbers are tried from suffix 1 upward, skipping any already in the database. The
            // suffix keeps counting across groups, so with SO-1-1 taken, two groups get SO-1-2 and
            // SO-1-3.
            do { number = $"{order.OrderNumber}-{suffix++}"; }
            while (await _db.OrderHeaders.AnyAsync(o => o.OrderNumber == number).ConfigureAwait(false));

            // The new order takes the zone of its first line's pick location, which in a zone
            // split is every line's zone. Otherwise it falls back to the original order's zone.
            var zone = group[0].PickLocation?.Zone;
            // Header data is copied from the original, but the new order starts available, with a
            // fresh entry time and the original's create time.
            var split = new OrderHeader
            {
                OrderNumber = number,
                Barcode = number,
                ClientOrderNumber = order.ClientOrderNumber,
                OrderStatus = LegacyOrderStatus.Available,
                Sequence = order.Sequence,
                Notes = order.Notes,
                InternalNotes = order.InternalNotes,
                ExternalId = order.ExternalId,
                OrderPickMethod = order.OrderPickMethod,
                CustomerName = order.CustomerName,
                CustomerNumber = order.CustomerNumber,
                VendorName = order.VendorName,
                UseLIFO = order.UseLIFO,
                CanConvertToEaches = order.CanConvertToEaches,
                CustomField1 = order.CustomField1,
                CustomField2 = order.CustomField2,
                CustomField3 = order.CustomField3,
                CustomField4 = order.CustomField4,
                CustomField5 = order.CustomField5,
                CreateDateTime = order.CreateDateTime,
                DateTimeRecordEntered = DateTime.UtcNow,
                ShipByDateTime = order.ShipByDateTime,
                SalesChannel = order.SalesChannel,
                HostSystem = order.HostSystem,
                ECommerceShop = order.ECommerceShop,
                SystemDefinedField = order.SystemDefinedField,
                PackageType = order.PackageType,
                ShippingInfoId = order.ShippingInfoId,
                ClientId = order.ClientId,
                AreaId = order.AreaId,
                ZoneId = zone?.Id ?? order.ZoneId,
                PickZoneName = zone?.Name ?? order.PickZoneName,
            };

            foreach (var od in group)
            {
                // Moving each line from the original's collection to the new order's collection
                // moves it to that order on save. A copy not yet on any order is simply added and
                // inserted.
                order.OrderDetails.Remove(od);
                split.OrderDetails.Add(od);
            }

            _db.OrderHeaders.Add(split);
            // The history row has no user, and no batch name, since no batch is set on the new
            // order.
            AddHistory(split, HistoryLogRecordType.OrderCreated, null);
            created.Add(split);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The callback runs after the save, once per new order, with that order's number.
        foreach (var split in created) orderSplitAction(new OrderSplit { OrderNumber = split.OrderNumber });
        return true;
    }

    /// <summary>
    /// Copies the line's definition but not its id, order, status, picks or pick times, so callers
    /// attach the copy to an order and adjust its quantity.
    /// </summary>
    private static OrderDetail CopyLine(OrderDetail od) => new()
    {
        LineNumber = od.LineNumber,
        Quantity = od.Quantity,
        Sequence = od.Sequence,
        LineValue = od.LineValue,
        Notes = od.Notes,
        HostId = od.HostId,
        BundleNumber = od.BundleNumber,
        ItemMasterId = od.ItemMasterId,
        PickLocationId = od.PickLocationId,
        PickLocation = od.PickLocation,
        HomeLocationId = od.HomeLocationId,
        DeviceId = od.DeviceId,
        NeedsAllocation = od.NeedsAllocation,
        UnitOfMeasure = od.UnitOfMeasure,
        Color = od.Color,
        PresentationPriority = od.PresentationPriority,
        BgColor = od.BgColor,
        FgColor = od.FgColor,
    };

    /// <summary>
    /// Only adds the row to the context; the caller's next save writes it. The two timestamps come
    /// from two separate UtcNow reads.
    /// </summary>
    private void AddHistory(OrderHeader order, HistoryLogRecordType type, string? user) =>
        _db.HistoryLogs.Add(new HistoryLog
        {
            OrderNumber = order.OrderNumber,
            DateTime1 = DateTime.UtcNow,
            RecordDateTime = DateTime.UtcNow,
            Type = type,
            User = user,
            Batch = order.Batch?.Name,
            Attributes = order.ExternalId
        });

    /// <summary>The completion report of an order (as CompleteOrder builds it) for a batch-complete callback.</summary>
    private static OrderComplete ToOrderComplete(OrderHeader oh) => new()
    {
        OrderNumber = oh.OrderNumber,
        Cart = oh.OrderDetails.FirstOrDefault()?.CurrentCart?.Label,
        BatchName = oh.Batch?.Name,
        CartCompartment = oh.CartCompartment?.CompartmentName,
        CartType = oh.CartType?.Name,
        HostId = oh.ExternalId,
        SystemDefinedField = oh.SystemDefinedField,
        CompletedShort = oh.OrderDetails.Any(od => od.Quantity > od.OrderDetailPicks.Sum(odp => odp.Quantity)),
        Host = oh.ECommerceShop,
        CustomField1 = oh.CustomField1,
        CustomField2 = oh.CustomField2,
        CustomField3 = oh.CustomField3,
        CustomField4 = oh.CustomField4,
        CustomField5 = oh.CustomField5,
        ClientCode = oh.Client?.Prefix ?? string.Empty,
        Area = oh.Area?.Name ?? string.Empty,
        PickCompletes = oh.OrderDetails.Select(d => new PickComplete
        {
            OrderNumber = oh.OrderNumber,
            LineNumber = d.LineNumber,
            ItemNumber = d.ItemMaster?.ItemNumber,
            HostId = d.HostId,
            PickLocation = d.PickLocation?.Name,
            Quantity = d.OrderDetailPicks.Sum(odp => odp.Quantity),
            UOM = d.UnitOfMeasure,
            BundleNumber = d.BundleNumber,
            CartLabel = d.CurrentCart?.Label,
        }).ToList(),
    };
}
