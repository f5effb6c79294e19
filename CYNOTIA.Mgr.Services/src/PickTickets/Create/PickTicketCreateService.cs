/*
 * Creates pick tickets for an existing order, either from request data that names the order and
 * its lines by id or by name, or as a bare stub. The full path validates the input and numbers the
 * ticket one past the order's highest ticket number. It then resolves the picking process,
 * allocation process and facility, saves the ticket with its tags and a history entry, creates its
 * lines and publishes two events. Saving the ticket and creating its lines share one transaction,
 * which this class opens only when none is already active. Bundle order lines, and kit order lines
 * on sales orders, go to expansion services; the rest become plain lines and trim the order line's
 * recorded shorts.
 */
using System.Diagnostics.CodeAnalysis;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTickets.Core;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Bundles;

namespace CYNOTIA.Mgr.Services.PickTickets.Create;

/// <summary>
/// Builds on the shared pick ticket base, which supplies the context, publisher and line validation
/// used here; the three fields below are the extra collaborators that only creation needs.
/// </summary>
public class PickTicketCreateService : PickTicketServiceBase, IPickTicketCreateService
{
    /// <summary>
    /// Resolves the request's tag names or ids onto the new ticket's tag collection before the
    /// first save.
    /// </summary>
    private readonly ITagService _tagService;
    /// <summary>
    /// Turns an order line whose fulfillment type is Bundle into pick ticket lines for the given
    /// ticket, in place of a single plain line.
    /// </summary>
    private readonly IBundleExpansionService _bundleExpansionService;
    /// <summary>
    /// Turns Kit and KitConfigurable order lines into pick ticket lines, used only when the order
    /// is a sales order.
    /// </summary>
    private readonly IKitExpansionService _kitExpansionService;

    /// <summary>
    /// All dependencies except the tag and expansion services are handed to the base class, which
    /// owns the context and publisher used throughout.
    /// </summary>
    public PickTicketCreateService(
        ManagerContext db,
        CYNOTIA.Mgr.Services.AppSetting.IAppSettingsService appSettingsService,
        IInventoryService inventoryService,
        IPickTicketLineService pickTicketLineService,
        IOrderLineCapacityService orderLineCapacityService,
        IPublisher publisher,
        ITagService tagService,
        IBundleExpansionService bundleExpansionService,
        IKitExpansionService kitExpansionService)
        : base(db, appSettingsService, inventoryService, pickTicketLineService, orderLineCapacityService, publisher)
    {
        _tagService = tagService;
        _bundleExpansionService = bundleExpansionService;
        _kitExpansionService = kitExpansionService;
    }

    /// <summary>
    /// Both overloads funnel into one private method, which tells the id-based and name-based
    /// shapes apart by their runtime type.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(CreatePickTicketWithIds data, CreatePickTicketConfig config, string createdBy)
    {
        return await ProcessPickTicketCreateAsync(data, config, createdBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Guid>> CreateAsync(CreatePickTicketWithNames data, CreatePickTicketConfig config, string createdBy)
    {
        return await ProcessPickTicketCreateAsync(data, config, createdBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Create a pick ticket stub — the ticket, its tag rows and a history log entry only, no lines, no quantity
    /// check, no published event. Stamps <see cref="PickTicket.ShortageResidue"/> from the caller.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateStubAsync(Guid orderId, string createdBy, bool isShortageResidue = false)
    {
        // A blank or whitespace-only user is rejected before any database access.
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return Error.Validation("General.Validation", "Created by cannot be blank.");
        }

        // The order is loaded tracked, with its tickets, because the next number and the inherited
        // process ids are taken from those tickets.
        var order = await _db.Orders.Include(o => o.PickTickets).FirstOrDefaultAsync(r => r.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // With no existing tickets these defaults stand, so the first stub gets number 1 and no
        // process ids.
        int maxTicketNumber = 0;
        Guid? pickingProcessId = null;
        Guid? allocationProcessId = null;

        if (order.PickTickets.Count > 0)
        {
            // Numbering follows the highest number, not the count: tickets numbered 1, 2 and 4
            // give a max of 4, so the stub becomes ticket 5 with PickTicketNumber "<order
            // number>-PT-5".
            maxTicketNumber = order.PickTickets.Max(x => x.TicketNumber);
            // The stub inherits the picking process of whichever existing ticket the loaded
            // collection yields first with one set; with none set it stays null.
            pickingProcessId = order.PickTickets.Where(pt => pt.PickingProcessId.HasValue)
                .Select(pt => pt.PickingProcessId).FirstOrDefault();
            // The allocation process is inherited the same way, independently, so it may come from
            // a different existing ticket than the picking process.
            allocationProcessId = order.PickTickets.Where(pt => pt.AllocationProcessId.HasValue)
                .Select(pt => pt.AllocationProcessId).FirstOrDefault();
        }

        var now = DateTime.UtcNow;
        int ticketNumber = maxTicketNumber + 1;

        // Unlike the full path, no Status, facility, routing plan entry or consolidation is set
        // here, so those take the entity's defaults.
        var pickTicket = new PickTicket
        {
            TicketNumber = ticketNumber,
            PickTicketNumber = $"{order.OrderNumber}-PT-{ticketNumber}",
            Sequence = order.Sequence,
            Notes = order.Notes,
            CustomField1 = order.CustomField1,
            CustomField2 = order.CustomField2,
            CustomField3 = order.CustomField3,
            CustomField4 = order.CustomField4,
            CustomField5 = order.CustomField5,
            OrderId = order.Id,
            PickingProcessId = pickingProcessId,
            AllocationProcessId = allocationProcessId,
            ShortageResidue = isShortageResidue,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now
        };

        // This save assigns the ticket's Id, which the tag copy and the returned value need.
        _db.PickTickets.Add(pickTicket);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // tags don't go through the tag service: the order's tag assignments are copied
        // straight onto the ticket
        await TransferOrderTagsToPickTicketAsync(order.Id, pickTicket.Id).ConfigureAwait(false);

        // OrderNumber in the history entry holds the pick ticket number, not the order number.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketCreated,
            OrderNumber = pickTicket.PickTicketNumber,
            RecordDateTime = DateTime.UtcNow,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5?.ToString(),
            User = createdBy
        });

        // The stub path runs three separate saves with no transaction, so a failure after the
        // first save leaves the ticket in place.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return pickTicket.Id;
    }

    /// <summary>
    /// Checks run in a fixed order: user, null data, data type, empty lines, order lookup, line
    /// validation, process and facility resolution. Each returns its error before anything is
    /// written.
    /// </summary>
    private async Task<ErrorOr<Guid>> ProcessPickTicketCreateAsync(CreatePickTicketBase data, CreatePickTicketConfig config, string createdBy)
    {
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return Error.Validation("General.Validation", "Created by cannot be blank.");
        }

        if (data is null)
        {
            return Error.Validation("General.Validation", "Pick ticket data can't be null.");
        }

        // Wraps the data so later steps branch on IsNamedData; a type other than the two known
        // request shapes fails here.
        var createData = ParsedCreateData.New(data);
        if (createData.IsError)
        {
            return createData.Errors;
        }

        // A request with an empty line list is refused, so every ticket created here starts with
        // at least one requested line.
        if (!createData.Value.HasLines())
        {
            return Error.Validation("General.Validation", "Pick ticket can't be created without lines.");
        }

        Order? order;
        // Name-based data finds the order by OrderNumber, id-based data by Id; both load without
        // tracking, with tickets for numbering and OrderProcess for process defaults.
        if (createData.Value.IsNamedData)
        {
            order = await _db.Orders
                .AsNoTracking()
                .Include(o => o.PickTickets)
                .Include(o => o.OrderProcess)
                .FirstOrDefaultAsync(o => o.OrderNumber == createData.Value.DataWithNames!.OrderNumber)
                .ConfigureAwait(false);
        }
        else
        {
            order = await _db.Orders
                .AsNoTracking()
                .Include(o => o.PickTickets)
                .Include(o => o.OrderProcess)
                .FirstOrDefaultAsync(o => o.Id == createData.Value.DataWithIds!.OrderId)
                .ConfigureAwait(false);
        }

        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order when creating pick ticket.");
        }

        // reject invalid lines before anything is created
        if (createData.Value.IsNamedData)
        {
            var withNamesLines = createData.Value.DataWithNames!.PickTicketLines;
            // Named lines are validated against the resolved order's id, while id-based lines
            // carry their own order line ids; an error from either call is returned unchanged.
            var validation = await ValidateLinesDataAsync(order.Id, withNamesLines);
            if (validation.IsError)
            {
                return validation.Errors;
            }
        }
        else
        {
            var withIdsLines = createData.Value.DataWithIds!.PickTicketLines;
            var validation = await ValidateLinesDataAsync(withIdsLines);
            if (validation.IsError)
            {
                return validation.Errors;
            }
        }

        #region PickTicket number

        // Same numbering rule as the stub: one past the highest existing ticket number, or 1 when
        // the order has none.
        int maxTicketNumber = 0;
        if (order.PickTickets.Count > 0)
        {
            maxTicketNumber = order.PickTickets.Max(x => x.TicketNumber);
        }

        int ticketNumber = maxTicketNumber + 1;

        #endregion PickTicket number

        var now = DateTime.UtcNow;

        // Exactly one of these casts succeeds, since ParsedCreateData.New has already rejected any
        // other type; the resolvers use whichever is non-null.
        var withIdsData = data as CreatePickTicketWithIds;
        var withNamesData = data as CreatePickTicketWithNames;

        // An unknown or ambiguous process or facility name stops creation here, still before
        // anything is saved.
        var pickingProcessResult = await ResolvePickingProcessIdAsync(order, config, withIdsData, withNamesData).ConfigureAwait(false);
        if (pickingProcessResult.IsError)
        {
            return pickingProcessResult.Errors;
        }

        var allocationProcessResult = await ResolveAllocationProcessIdAsync(order, config, withIdsData, withNamesData).ConfigureAwait(false);
        if (allocationProcessResult.IsError)
        {
            return allocationProcessResult.Errors;
        }

        var facilityResult = await ResolveFacilityIdAsync(withIdsData, withNamesData).ConfigureAwait(false);
        if (facilityResult.IsError)
        {
            return facilityResult.Errors;
        }

        // Status is OnHold only when the config asks for it, otherwise Available. The routing plan
        // entry can only come from id-based data and is null for named data.
        var pickTicket = new PickTicket
        {
            TicketNumber = ticketNumber,
            PickTicketNumber = $"{order.OrderNumber}-PT-{ticketNumber}",
            Status = config.OnHold ? PickTicketStatus.OnHold : PickTicketStatus.Available,
            Sequence = order.Sequence,
            Notes = order.Notes,
            CustomField1 = order.CustomField1,
            CustomField2 = order.CustomField2,
            CustomField3 = order.CustomField3,
            CustomField4 = order.CustomField4,
            CustomField5 = order.CustomField5,
            OrderId = order.Id,
            PickingProcessId = pickingProcessResult.Value,
            AllocationProcessId = allocationProcessResult.Value,
            FacilityId = facilityResult.Value,
            FulfillmentRoutingPlanEntryId = withIdsData?.FulfillmentRoutingPlanEntryId,
            PickTicketConsolidationId = data.PickTicketConsolidationId,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now
        };

        // Called before the ticket is added to the context, so whatever the tag service places in
        // pickTicket.Tags is written by the ticket's first save.
        await _tagService
            .ResolveAndAttachAsync(pickTicket.Tags, data.Tags, createdBy)
            .ConfigureAwait(false);

        // Null when a transaction is already open, so this method neither commits nor rolls back a
        // caller's transaction; await using then disposes only one it began itself.
        await using var transaction = _db.Database.CurrentTransaction is null
            ? await _db.Database.BeginTransactionAsync().ConfigureAwait(false)
            : null;

        _db.PickTickets.Add(pickTicket);
        // The ticket is saved before its lines exist, inside a transaction that is committed only
        // once the lines are created, so a failure while creating lines keeps no ticket; inside a
        // caller's transaction the rollback is left to the caller.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // tags don't go through the tag service: the order's tag assignments are copied
        // straight onto the ticket
        await TransferOrderTagsToPickTicketAsync(order.Id, pickTicket.Id).ConfigureAwait(false);

        // The history entry is only queued here; it is written by the save inside line creation,
        // so it shares the fate of the lines.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = HistoryLogRecordType.PickTicketCreated,
            OrderNumber = pickTicket.PickTicketNumber,
            RecordDateTime = now,
            CustomField1 = pickTicket.CustomField1,
            CustomField2 = pickTicket.CustomField2,
            CustomField3 = pickTicket.CustomField3,
            CustomField4 = pickTicket.CustomField4,
            CustomField5 = pickTicket.CustomField5?.ToString(),
            User = createdBy
        });

        // kits are only expanded for outbound orders
        bool explodeKits = order.Type == OrderType.SalesOrder;

        // Each overload adds its lines and calls SaveChanges once, so the queued history entry and
        // the lines are saved together.
        ErrorOr<Success> pickTicketLineCreateResult;
        if (createData.Value.IsNamedData)
        {
            pickTicketLineCreateResult = await CreatePickTicketLinesAsync(pickTicket.Id, order.Id, createData.Value.DataWithNames!.PickTicketLines, explodeKits)
                .ConfigureAwait(false);
        }
        else
        {
            pickTicketLineCreateResult = await CreatePickTicketLinesAsync(pickTicket.Id, createData.Value.DataWithIds!.PickTicketLines, explodeKits)
                .ConfigureAwait(false);
        }

        // On a line error the ticket and tag rows are already saved; only a transaction opened
        // here is rolled back, and under a caller's transaction the error is simply returned.
        if (pickTicketLineCreateResult.IsError)
        {
            if (transaction is not null)
            {
                await transaction.RollbackAsync().ConfigureAwait(false);
                // The rolled-back ticket and what was queued for it leave the context, so a later
                // save does not write lines for a ticket that is not there.
                foreach (var entry in _db.ChangeTracker.Entries().Where(e => e.Entity == pickTicket || e.State == EntityState.Added).ToList())
                {
                    entry.State = EntityState.Detached;
                }
            }

            return pickTicketLineCreateResult.Errors;
        }

        // Committing before publishing means handlers of the events below can see the ticket and
        // its lines.
        if (transaction is not null)
        {
            await transaction.CommitAsync().ConfigureAwait(false);
        }

        // The state-changed event goes out before the created event, and neither is published when
        // line creation fails.
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId))
            .ConfigureAwait(false);

        await _publisher.Publish(new PickTicketCreatedEvent(pickTicket.Id)).ConfigureAwait(false);

        return pickTicket.Id;
    }

    /// <summary>
    /// Precedence: the config's inherit flag wins, then id-based data, then a named process, and a
    /// blank name falls back to the order process. Without an order process the result is null.
    /// </summary>
    private async Task<ErrorOr<Guid?>> ResolvePickingProcessIdAsync(
        Order order,
        CreatePickTicketConfig config,
        CreatePickTicketWithIds? withIdsData,
        CreatePickTicketWithNames? withNamesData)
    {
        if (config.InheritPickingProcessFromParentOrderProcess)
        {
            return order.OrderProcess?.PickingProcessId;
        }

        if (withIdsData is not null)
        {
            // Id-based data is taken as given, including a null id, with no fallback to the order
            // process.
            return withIdsData.PickingProcessId;
        }

        if (string.IsNullOrWhiteSpace(withNamesData?.PickingProcessName))
        {
            return order.OrderProcess?.PickingProcessId;
        }

        var name = withNamesData.PickingProcessName;
        // Take(2) is enough to tell none, one and several matches apart without loading every
        // same-named row.
        var matchingIds = await _db.PickingProcesses
            .Where(pp => pp.Name == name)
            .Select(pp => pp.Id)
            .Take(2)
            .ToListAsync()
            .ConfigureAwait(false);

        if (matchingIds.Count == 0)
        {
            return Error.Validation("General.Validation", $"No picking process named '{name}'.");
        }

        if (matchingIds.Count > 1)
        {
            return Error.Validation("General.Validation", $"Multiple picking processes named '{name}'; cannot disambiguate.");
        }

        // Succeeds only when exactly one picking process has this name.
        return (Guid?)matchingIds[0];
    }

    /// <summary>
    /// Mirrors the picking process resolution step for step, reading AllocationProcessId and the
    /// AllocationProcesses set instead.
    /// </summary>
    private async Task<ErrorOr<Guid?>> ResolveAllocationProcessIdAsync(
        Order order,
        CreatePickTicketConfig config,
        CreatePickTicketWithIds? withIdsData,
        CreatePickTicketWithNames? withNamesData)
    {
        if (config.InheritAllocationProcessFromParentOrderProcess)
        {
            // With the inherit flag set, any process id or name in the request is ignored.
            return order.OrderProcess?.AllocationProcessId;
        }

        if (withIdsData is not null)
        {
            return withIdsData.AllocationProcessId;
        }

        if (string.IsNullOrWhiteSpace(withNamesData?.AllocationProcessName))
        {
            return order.OrderProcess?.AllocationProcessId;
        }

        var name = withNamesData.AllocationProcessName;
        // As with picking processes, two rows are fetched at most, which is enough to reject an
        // ambiguous name.
        var matchingIds = await _db.AllocationProcesses
            .Where(ap => ap.Name == name)
            .Select(ap => ap.Id)
            .Take(2)
            .ToListAsync()
            .ConfigureAwait(false);

        if (matchingIds.Count == 0)
        {
            return Error.Validation("General.Validation", $"No allocation process named '{name}'.");
        }

        if (matchingIds.Count > 1)
        {
            return Error.Validation("General.Validation", $"Multiple allocation processes named '{name}'; cannot disambiguate.");
        }

        return (Guid?)matchingIds[0];
    }

    /// <summary>
    /// Unlike the process resolvers there is no order-level default: no id or a blank name yields a
    /// null facility.
    /// </summary>
    private async Task<ErrorOr<Guid?>> ResolveFacilityIdAsync(CreatePickTicketWithIds? withIdsData, CreatePickTicketWithNames? withNamesData)
    {
        if (withIdsData is not null)
        {
            return withIdsData.FacilityId;
        }

        if (string.IsNullOrWhiteSpace(withNamesData?.FacilityName))
        {
            return (Guid?)null;
        }

        var name = withNamesData.FacilityName;
        // Only a missing name is an error here; when several facilities share the name, the first
        // row the query returns is used.
        Guid? facilityId = await _db.Facilities
            .Where(f => f.Name == name)
            .Select(f => (Guid?)f.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (facilityId is null)
        {
            return Error.Validation("General.Validation", $"No facility named '{name}'.");
        }

        return facilityId;
    }

    /// <summary>
    /// Id-based line creation: each data line is matched to its order line by LineId. A LineId with
    /// no order line is skipped without error.
    /// </summary>
    private async Task<ErrorOr<Success>> CreatePickTicketLinesAsync(Guid pickTicketId, IReadOnlyList<CreatePickTicketLineWithIds> dataLines, bool explodeKits)
    {
        // Left as a deferred sequence; EF translates the Contains below into a filter over these
        // ids.
        var orderLineIds = dataLines.Select(l => l.LineId);

        // Existing pick ticket lines with their picks and the order line's short with its
        // performed shorts are loaded tracked. The quantity check and the short adjustment below
        // read them, and changes to the shorts are saved at the end.
        var lineMap = await _db.ItemOrderLines
            .Include(ol => ol.PickTicketLines)
            .ThenInclude(od => od.Picks)
            .Include(ol => ol.Short)
            .ThenInclude(s => s!.ShortsPerformed)
            .Where(x => orderLineIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id)
            .ConfigureAwait(false);

        foreach (var dl in dataLines)
        {
            if (lineMap.TryGetValue(dl.LineId, out var itemOrderLine))
            {
                // A line with no item master fails the whole call; lines added to the context
                // before it are not saved by this method.
                if (itemOrderLine.ItemMasterId == null)
                {
                    return Error.Validation("General.Validation", $"Order line {itemOrderLine.Id} has no ItemMasterId; cannot create a pick ticket line.");
                }

                var itemMasterId = itemOrderLine.ItemMasterId.Value;

                // Bundle lines are expanded even when kits are not, and the requested quantity,
                // location and device are not applied on this branch.
                if (itemOrderLine.FulfillmentTypeSnapshot == FulfillmentType.Bundle)
                {
                    var expandResult = await _bundleExpansionService
                        .ExpandBundleLineAsync(itemOrderLine, new PickTicket { Id = pickTicketId })
                        .ConfigureAwait(false);

                    if (expandResult.IsError)
                    {
                        return expandResult.Errors;
                    }

                    continue;
                }

                // Kit expansion applies only when explodeKits is set; on other orders a kit line
                // falls through and is created as a plain line.
                if (explodeKits && itemOrderLine.FulfillmentTypeSnapshot is FulfillmentType.Kit or FulfillmentType.KitConfigurable)
                {
                    var expandResult = await _kitExpansionService
                        .ExpandKitLineAsync(itemOrderLine, new PickTicket { Id = pickTicketId })
                        .ConfigureAwait(false);

                    if (expandResult.IsError)
                    {
                        return expandResult.Errors;
                    }

                    continue;
                }

                int currentPtlQuantity = itemOrderLine.PickTicketLines.Sum(ptl => ptl.Quantity);
                // The new quantity plus what existing pick ticket lines already hold may not
                // exceed the order line quantity. With an order line of 10 and existing lines
                // summing to 6, a request of 4 passes and 5 fails; zero or negative always fails.
                if (dl.Quantity <= 0 || currentPtlQuantity + dl.Quantity > itemOrderLine.Quantity)
                {
                    return Error.Validation("General.Validation", $"Can't create pick ticket line for order line {itemOrderLine.Id}: quantity must be greater than zero and within the order line's remaining quantity.");
                }

                // Most fields are copied from the order line; only Quantity, PickLocationId and
                // DeviceId come from the request, and the location and device ids are used as
                // given.
                var pickTicketLine = new PickTicketLine
                {
                    LineNumber = itemOrderLine.LineNumber,
                    Quantity = dl.Quantity,
                    PickStatus = itemOrderLine.PickStatus,
                    Notes = itemOrderLine.Notes,
                    HasOverflow = false,
                    BgColor = itemOrderLine.BgColor,
                    FgColor = itemOrderLine.FgColor,
                    OrderLineId = itemOrderLine.Id,
                    PickTicketId = pickTicketId,
                    ItemMasterId = itemMasterId,
                    LotId = itemOrderLine.LotId,
                    SerialId = itemOrderLine.SerialId,
                    PickLocationId = dl.PickLocationId,
                    DeviceId = dl.DeviceId
                };

                _db.PickTicketLines.Add(pickTicketLine);

                // Remove ShortPerformed corresponding to same quantity as removing from order line
                if (itemOrderLine.Short is not null)
                {
                    // The excess of allocated plus shorted over ordered is taken off the shorts.
                    // Ordered 10, allocated 4 before, 5 now, and shorted 3 gives 9 + 3 - 10 = 2 to
                    // remove; a result of zero or less removes nothing.
                    int quantityToRemove = (currentPtlQuantity + dl.Quantity) + itemOrderLine.Short.ShortsPerformed.Sum(sp => sp.ShortedQuantity) - itemOrderLine.Quantity;
                    RemoveShortPerformedQuantity(itemOrderLine.Short, quantityToRemove);
                }
            }
        }

        // One save writes every added line, the queued history entry and the short changes; bundle
        // and kit expansion may also have added to the context.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Name-based line creation: order lines are matched by LineNumber within this order only, and
    /// pick locations and devices are looked up by name.
    /// </summary>
    private async Task<ErrorOr<Success>> CreatePickTicketLinesAsync(Guid pickTicketId, Guid orderId, IReadOnlyList<CreatePickTicketLineWithNames> dataLines, bool explodeKits)
    {
        // A number that matches no order line of the order is skipped without error.
        var orderLineNumbers = dataLines.Select(l => l.LineNumber);

        // an order line number may match several lines; they are grouped per number and
        // the first match is used
        var lineMap = (await _db.ItemOrderLines
            .Include(ol => ol.PickTicketLines)
            .ThenInclude(ptl => ptl.Picks)
            .Include(ol => ol.Short)
            .ThenInclude(s => s!.ShortsPerformed)
            .Where(x => x.OrderId == orderId && orderLineNumbers.Contains(x.LineNumber))
            .GroupBy(x => x.LineNumber)
            .ToDictionaryAsync(g => g.Key, g => g.ToList())
            .ConfigureAwait(false));

        // resolve the names once, not per data line
        var pickLocationNames = dataLines.Select(l => l.PickLocation).Where(n => !string.IsNullOrWhiteSpace(n)).OfType<string>();
        // Only locations of type Pick are candidates, so a name that belongs only to another
        // location type resolves to no location.
        var pickLocationMap = await _db.Locations
            .AsNoTracking()
            .Where(l => l.LocType == LocationType.Pick && pickLocationNames.Contains(l.Name))
            .ToDictionaryAsync(x => x.Name, x => x.Id)
            .ConfigureAwait(false);

        var deviceNames = dataLines.Select(l => l.Device).Where(n => !string.IsNullOrWhiteSpace(n)).OfType<string>();
        // Devices are matched by name alone, with no type filter.
        var deviceMap = await _db.Devices
            .AsNoTracking()
            .Where(d => deviceNames.Contains(d.Name))
            .ToDictionaryAsync(x => x.Name, x => x.Id)
            .ConfigureAwait(false);

        foreach (var dl in dataLines)
        {
            if (lineMap.TryGetValue(dl.LineNumber, out var matchedOrderLines))
            {
                int? pickLocationId = null;
                // A location name that is blank or not found leaves the line without a pick
                // location rather than failing.
                if (!string.IsNullOrWhiteSpace(dl.PickLocation) && pickLocationMap.TryGetValue(dl.PickLocation, out var resolvedPickLocationId))
                {
                    pickLocationId = resolvedPickLocationId;
                }

                int? deviceId = null;
                // An unknown device name likewise leaves DeviceId null instead of raising an
                // error.
                if (!string.IsNullOrWhiteSpace(dl.Device) && deviceMap.TryGetValue(dl.Device, out var resolvedDeviceId))
                {
                    deviceId = resolvedDeviceId;
                }

                // When several order lines share this number, the first one in the group is used
                // and the rest are ignored.
                var itemOrderLine = matchedOrderLines.First();

                if (itemOrderLine.ItemMasterId == null)
                {
                    return Error.Validation("General.Validation", $"Order line {itemOrderLine.Id} has no ItemMasterId; cannot create a pick ticket line.");
                }

                var itemMasterId = itemOrderLine.ItemMasterId.Value;

                // From here the checks and line building match the id-based overload; only the
                // pick location and device come from the name lookups above.
                if (itemOrderLine.FulfillmentTypeSnapshot == FulfillmentType.Bundle)
                {
                    var expandResult = await _bundleExpansionService
                        .ExpandBundleLineAsync(itemOrderLine, new PickTicket { Id = pickTicketId })
                        .ConfigureAwait(false);

                    if (expandResult.IsError)
                    {
                        return expandResult.Errors;
                    }

                    continue;
                }

                if (explodeKits && itemOrderLine.FulfillmentTypeSnapshot is FulfillmentType.Kit or FulfillmentType.KitConfigurable)
                {
                    var expandResult = await _kitExpansionService
                        .ExpandKitLineAsync(itemOrderLine, new PickTicket { Id = pickTicketId })
                        .ConfigureAwait(false);

                    if (expandResult.IsError)
                    {
                        return expandResult.Errors;
                    }

                    continue;
                }

                int currentPtlQuantity = itemOrderLine.PickTicketLines.Sum(ptl => ptl.Quantity);
                // Same remaining-quantity rule as the id-based overload: existing plus requested
                // must not exceed the order line quantity, and the requested quantity must be
                // positive.
                if (dl.Quantity <= 0 || currentPtlQuantity + dl.Quantity > itemOrderLine.Quantity)
                {
                    return Error.Validation("General.Validation", $"Can't create pick ticket line for order line {itemOrderLine.Id}: quantity must be greater than zero and within the order line's remaining quantity.");
                }

                var pickTicketLine = new PickTicketLine
                {
                    LineNumber = itemOrderLine.LineNumber,
                    Quantity = dl.Quantity,
                    PickStatus = itemOrderLine.PickStatus,
                    Notes = itemOrderLine.Notes,
                    HasOverflow = false,
                    BgColor = itemOrderLine.BgColor,
                    FgColor = itemOrderLine.FgColor,
                    OrderLineId = itemOrderLine.Id,
                    PickTicketId = pickTicketId,
                    ItemMasterId = itemMasterId,
                    LotId = itemOrderLine.LotId,
                    SerialId = itemOrderLine.SerialId,
                    PickLocationId = pickLocationId,
                    DeviceId = deviceId
                };

                _db.PickTicketLines.Add(pickTicketLine);

                // Remove ShortPerformed corresponding to same quantity as removing from order line
                if (itemOrderLine.Short is not null)
                {
                    // Same excess formula as the id-based overload: allocated plus shorted minus
                    // ordered; a non-positive result is ignored by the removal method.
                    int quantityToRemove = (currentPtlQuantity + dl.Quantity) + itemOrderLine.Short.ShortsPerformed.Sum(sp => sp.ShortedQuantity) - itemOrderLine.Quantity;
                    RemoveShortPerformedQuantity(itemOrderLine.Short, quantityToRemove);
                }
            }
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Takes quantity off the performed shorts oldest first by CreatedDateTime: whole records that
    /// fit are deleted and the next one is reduced. Removing 2 from shorts of 1 then 2 deletes the
    /// first and leaves the second at 1.
    /// </summary>
    private void RemoveShortPerformedQuantity(PickTicketLineShort lineShort, int quantityToRemove)
    {
        // A zero or negative amount means nothing is over-allocated, so the shorts stay as they
        // are.
        if (quantityToRemove <= 0)
        {
            return;
        }

        // Deletions are collected and applied after the loop because the loop enumerates
        // ShortsPerformed, which may not be changed while enumerated.
        var shortsToRemove = new List<PickTicketLineShortPerformed>();

        foreach (var sp in lineShort.ShortsPerformed.OrderBy(sp => sp.CreatedDateTime))
        {
            if (quantityToRemove <= 0)
            {
                break;
            }

            if (sp.ShortedQuantity <= quantityToRemove)
            {
                quantityToRemove -= sp.ShortedQuantity;
                shortsToRemove.Add(sp);
            }
            else
            {
                // A partial reduction only edits the tracked entity; it is written by the caller's
                // SaveChanges.
                sp.ShortedQuantity -= quantityToRemove;
                quantityToRemove = 0;
            }
        }

        foreach (var sp in shortsToRemove)
        {
            // Removed from both the navigation collection and the set, so the loaded short and the
            // database agree after the next save.
            lineShort.ShortsPerformed.Remove(sp);
            _db.PickTicketLineShortsPerformed.Remove(sp);
        }
    }

    /// <summary>
    /// Holds exactly one of the two request shapes, with IsNamedData saying which one, so callers
    /// branch once instead of repeating type tests.
    /// </summary>
    private class ParsedCreateData
    {
        /// <summary>
        /// These attributes tell the compiler which of the two properties is non-null for each
        /// value of IsNamedData.
        /// </summary>
        [MemberNotNullWhen(true, nameof(DataWithNames))]
        [MemberNotNullWhen(false, nameof(DataWithIds))]
        public bool IsNamedData { get; }
        public CreatePickTicketWithNames? DataWithNames { get; }
        public CreatePickTicketWithIds? DataWithIds { get; }

        private ParsedCreateData()
        { }

        public ParsedCreateData(CreatePickTicketWithNames data)
        {
            IsNamedData = true;
            DataWithNames = data;
            DataWithIds = null;
        }

        public ParsedCreateData(CreatePickTicketWithIds data)
        {
            IsNamedData = false;
            DataWithNames = null;
            DataWithIds = data;
        }

        /// <summary>
        /// Reports whether the held request has at least one line, reading whichever line list
        /// matches the shape.
        /// </summary>
        public bool HasLines()
        {
            if (IsNamedData)
            {
                return DataWithNames!.PickTicketLines.Any();
            }

            return DataWithIds!.PickTicketLines.Any();
        }

        /// <summary>
        /// Names are tested before ids; any other subtype of the base request gives a validation
        /// error instead of an exception.
        /// </summary>
        public static ErrorOr<ParsedCreateData> New(CreatePickTicketBase data)
        {
            if (data is CreatePickTicketWithNames withNames)
            {
                return new ParsedCreateData(withNames);
            }

            if (data is CreatePickTicketWithIds withIds)
            {
                return new ParsedCreateData(withIds);
            }

            return Error.Validation("General.Validation", "Invalid object type for order creation.");
        }
    }

    /// <summary>
    /// Copy the parent order's tag assignments onto a newly minted pick ticket as
    /// (PickTicketId, TagId) rows in the pick-ticket join table.
    /// </summary>
    private async Task TransferOrderTagsToPickTicketAsync(Guid orderId, Guid pickTicketId)
    {
        // Only the order's tag ids are read; the tags themselves are not loaded.
        var tagIds = await _db.OrderTags
            .Where(ot => ot.OrderId == orderId)
            .Select(ot => ot.TagId)
            .ToArrayAsync()
            .ConfigureAwait(false);

        // With no tags on the order nothing is added and no extra save is made.
        if (tagIds.Length == 0)
        {
            return;
        }

        // One join row per order tag; tags the tag service already attached are not checked
        // against these rows.
        foreach (var tagId in tagIds)
        {
            _db.PickTicketTags.Add(new PickTicketTag
            {
                PickTicketId = pickTicketId,
                TagId = tagId
            });
        }

        // Saved at once, so in the full path the rows fall inside the same transaction as the
        // ticket, and in the stub path they are written by their own save.
        await _db.SaveChangesAsync().ConfigureAwait(false);
    }
}
