/*
 * Creates work orders, from ids or from names, and adds single lines to existing work orders. Both
 * create overloads first validate their arguments. They then resolve the order number, client,
 * facility, order process and an optional production run, map their lines into OrderLineRequest
 * values and pass everything to ProcessCreateAsync. That method rejects a duplicate number or a
 * run in another facility, builds the order and its lines, and adds an optional pick ticket, kit
 * run lines and a history entry before one save. Events and status recalculation follow only after
 * that save.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;
using CYNOTIA.Mgr.Services.Abst.Events.WorkOrders;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.OrderLines;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.Orders;
using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;
using CYNOTIA.Mgr.Services.WorkOrders.Create.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Create;

/// <summary>
/// Default implementation of IWorkOrderCreateService. Both create overloads resolve their client,
/// facility, order process, production run and items, then save the order, its lines, the optional
/// pick ticket and production run lines and a history entry in one transaction; WorkOrderCreatedEvent goes
/// out after it. The kit lines go on the named production run, or on a new one when the config
/// asks for it; the run must be in the work order's facility.
/// </summary>
public class WorkOrderCreateService : OrderCommandServiceBase, IWorkOrderCreateService
{
    /// <summary>
    /// Passed to BuildLinesAsync when an order is created and to ProcessCreateLineAsync when a line
    /// is added later.
    /// </summary>
    private readonly IItemOrderLineFactory _itemOrderLineFactory;
    /// <summary>
    /// Both expansion services are handed only to AddPickTicketAsync, so they take part only when
    /// the config asks for a pick ticket.
    /// </summary>
    private readonly IBundleExpansionService _bundleExpansionService;
    private readonly IKitExpansionService _kitExpansionService;

    public WorkOrderCreateService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService,
        IPublisher publisher,
        IItemOrderLineFactory itemOrderLineFactory,
        IBundleExpansionService bundleExpansionService,
        IKitExpansionService kitExpansionService)
        : base(db, appSettingsService, orderProcessService, clientService, publisher)
    {
        _itemOrderLineFactory = itemOrderLineFactory;
        _bundleExpansionService = bundleExpansionService;
        _kitExpansionService = kitExpansionService;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(CreateWorkOrderWithIds data, CreateWorkOrderConfig config, string createdBy)
    {
        // Check runs first so that null data or config returns a validation error before
        // data.OrderNumber is read below.
        var check = Check(data, config, createdBy);
        if (check.IsError)
        {
            return check.Errors;
        }

        // The finalized number, not data.OrderNumber, is what ProcessCreateAsync tests for
        // duplicates and stores on the order.
        var orderNumber = await FinalizeOrderNumberAsync(data.OrderNumber, data.ClientId).ConfigureAwait(false);
        if (orderNumber.IsError)
        {
            return orderNumber.Errors;
        }

        var client = await ResolveOptionalClientAsync(new NameOrIdData<int>(data.ClientId)).ConfigureAwait(false);
        if (client.IsError)
        {
            return client.Errors;
        }

        // A null FacilityId skips the lookup and leaves the order without a facility; a given id
        // must exist.
        if (data.FacilityId is Guid facilityId && !await _db.Facilities.AnyAsync(f => f.Id == facilityId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find facility.");
        }

        // Resolution is limited to the WorkOrder process type and falls back to a default when
        // none is named.
        var orderProcess = await ResolveOrderProcessOrDefaultAsync(new NameOrIdData<Guid>(data.OrderProcessId), OrderProcessType.WorkOrder).ConfigureAwait(false);
        if (orderProcess.IsError)
        {
            return orderProcess.Errors;
        }

        ProductionRun? productionRun = null;
        // The run is only loaded and proved to exist here; its facility is compared with the
        // order's later, in ProcessCreateAsync.
        if (data.ProductionRunId is Guid runId)
        {
            productionRun = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.Id == runId).ConfigureAwait(false);
            if (productionRun is null)
            {
                return Error.NotFound("General.NotFound", "Could not find production run.");
            }
        }

        // Id-based lines keep their Kind, ItemId, Description, Amount and Currency; the
        // item-number slot is passed as null.
        var lines = data.OrderLines
            .Select(l => new OrderLineRequest(l.LineNumber, l.Quantity, l.Kind, l.ItemId, null, l.Description, l.Amount, l.Currency,
                l.Notes, l.ExternalId, l.BgColor, l.FgColor, l.KitConfigurationId))
            .ToList();

        return await ProcessCreateAsync(data, orderNumber.Value, client.Value, data.FacilityId, orderProcess.Value, productionRun, lines, config, createdBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(CreateWorkOrderWithNames data, CreateWorkOrderConfig config, string createdBy)
    {
        var check = Check(data, config, createdBy);
        if (check.IsError)
        {
            return check.Errors;
        }

        // A missing client name becomes an empty string for both the order number step and the
        // client lookup.
        var orderNumber = await FinalizeOrderNumberAsync(data.OrderNumber, data.Client ?? string.Empty).ConfigureAwait(false);
        if (orderNumber.IsError)
        {
            return orderNumber.Errors;
        }

        var client = await ResolveOptionalClientAsync(new NameOrIdData<int>(data.Client ?? string.Empty)).ConfigureAwait(false);
        if (client.IsError)
        {
            return client.Errors;
        }

        Guid? facilityId = null;
        // A blank facility name means no facility, while a name that matches no facility is an
        // error.
        if (!string.IsNullOrWhiteSpace(data.Facility))
        {
            facilityId = await _db.Facilities
                .Where(f => f.Name == data.Facility)
                .Select(f => (Guid?)f.Id)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);

            if (facilityId is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find facility '{data.Facility}'.");
            }
        }

        var orderProcess = await ResolveOrderProcessOrDefaultAsync(new NameOrIdData<Guid>(data.OrderProcess ?? string.Empty), OrderProcessType.WorkOrder).ConfigureAwait(false);
        if (orderProcess.IsError)
        {
            return orderProcess.Errors;
        }

        ProductionRun? productionRun = null;
        if (!string.IsNullOrWhiteSpace(data.ProductionRunNumber))
        {
            // The run is found by its ProductionRunNumber string, such as "PRODUCTION001", rather
            // than by id.
            productionRun = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.ProductionRunNumber == data.ProductionRunNumber).ConfigureAwait(false);
            if (productionRun is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find production run '{data.ProductionRunNumber}'.");
            }
        }

        // Named lines are always Item lines identified by item number, with no description, amount
        // or currency.
        var lines = data.OrderLines
            .Select(l => new OrderLineRequest(l.LineNumber, l.Quantity, OrderLineKind.Item, null, l.ItemNumber ?? string.Empty, null, null, null,
                l.Notes, l.ExternalId, l.BgColor, l.FgColor, l.KitConfigurationId))
            .ToList();

        return await ProcessCreateAsync(data, orderNumber.Value, client.Value, facilityId, orderProcess.Value, productionRun, lines, config, createdBy).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(Guid orderId, CreateWorkOrderLineWithIds dataLine, string createdBy)
    {
        // dataLine is read on the next line, so a null is turned into a validation error first.
        if (dataLine is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        var request = new OrderLineRequest(dataLine.LineNumber, dataLine.Quantity, dataLine.Kind, dataLine.ItemId, null, dataLine.Description,
            dataLine.Amount, dataLine.Currency, dataLine.Notes, dataLine.ExternalId, dataLine.BgColor, dataLine.FgColor, dataLine.KitConfigurationId);

        // The selector tells the shared line path how to read the facility of a WorkOrder.
        return await ProcessCreateLineAsync<WorkOrder>(orderId, request, createdBy, o => o.FacilityId, _itemOrderLineFactory).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(string orderNumber, string client, CreateWorkOrderLineWithNames dataLine, string createdBy)
    {
        if (dataLine is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        // The order is located by number and client first, so an unknown pair fails before any
        // line is mapped.
        var orderId = await GetOrderIdAsync<WorkOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        var request = new OrderLineRequest(dataLine.LineNumber, dataLine.Quantity, OrderLineKind.Item, null, dataLine.ItemNumber ?? string.Empty,
            null, null, null, dataLine.Notes, dataLine.ExternalId, dataLine.BgColor, dataLine.FgColor, dataLine.KitConfigurationId);

        return await ProcessCreateLineAsync<WorkOrder>(orderId.Value, request, createdBy, o => o.FacilityId, _itemOrderLineFactory).ConfigureAwait(false);
    }

    /// <summary>
    /// createdBy is checked before data and config, so a blank creator is reported even when the
    /// data is also null.
    /// </summary>
    private static ErrorOr<Success> Check(CreateWorkOrderBase data, CreateWorkOrderConfig config, string createdBy)
    {
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return Error.Validation("General.Validation", "Created by can't be blank.");
        }

        if (data is null || config is null)
        {
            return Error.Validation("General.Validation", "Order data can't be null.");
        }

        return Result.Success;
    }

    private async Task<ErrorOr<Guid>> ProcessCreateAsync(
        AddOrUpdateWorkOrderBase data,
        string orderNumber,
        Client? client,
        Guid? facilityId,
        OrderProcess? orderProcess,
        ProductionRun? productionRun,
        IReadOnlyList<OrderLineRequest> lineRequests,
        CreateWorkOrderConfig config,
        string createdBy)
    {
        // The query runs over _db.Orders, so the number must be unique across all order types, not
        // only work orders.
        if (await _db.Orders.AnyAsync(o => o.OrderNumber == orderNumber).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An order already exists with the order number '{orderNumber}'.");
        }

        // Null equals null here: a run with no facility fits an order with no facility, but a run
        // in facility A conflicts with an order in facility B or in none.
        if (productionRun is not null && productionRun.FacilityId != facilityId)
        {
            return Error.Conflict("General.Conflict", $"Production run {productionRun.ProductionRunNumber} is in another facility than the work order.");
        }

        // One timestamp serves the order, any new run and its run lines, so they share a created
        // time; PlacedUtc defaults to it as well.
        var now = DateTime.UtcNow;
        // The id is generated here because BuildLinesAsync and the history entry need order.Id
        // before anything is saved.
        var order = new WorkOrder
        {
            Id = Guid.CreateVersion7(),
            OrderNumber = orderNumber,
            ClientOrderNumber = data.ClientOrderNumber ?? string.Empty,
            Status = OrderStatus.Available,
            Sequence = data.Sequence,
            Notes = data.Notes ?? string.Empty,
            ExternalId = data.ExternalId ?? string.Empty,
            ExternalSystem = data.ExternalSystem ?? string.Empty,
            Barcode = data.Barcode ?? string.Empty,
            PlacedUtc = data.PlacedDateTime ?? now,
            CustomField1 = data.CustomField1 ?? string.Empty,
            CustomField2 = data.CustomField2 ?? string.Empty,
            CustomField3 = data.CustomField3 ?? string.Empty,
            CustomField4 = data.CustomField4 ?? string.Empty,
            CustomField5 = data.CustomField5,
            ClientId = client?.Id,
            FacilityId = facilityId,
            OrderProcessId = orderProcess?.Id,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        // Lines are built before the order is added to the context and before any transaction
        // opens, so an error here returns early.
        var lines = await BuildLinesAsync(order.Id, lineRequests, config.AutoGenerateLineNumbersOnNull, facilityId, _itemOrderLineFactory, createdBy).ConfigureAwait(false);
        if (lines.IsError)
        {
            return lines.Errors;
        }

        // The bundle expansion saves as it goes, so the order, its lines, its pick ticket and run
        // lines are written in one transaction (unless the caller already has one open).
        var transaction = _db.Database.CurrentTransaction is null
            ? await _db.Database.BeginTransactionAsync().ConfigureAwait(false)
            : null;
        PickTicket? pickTicket = null;
        try
        {
            _db.WorkOrders.Add(order);
            _db.OrderLines.AddRange(lines.Value);

            // Only ItemOrderLine instances go on to the pick ticket and production run steps;
            // other line kinds are just saved with the order.
            var itemLines = lines.Value.OfType<ItemOrderLine>().ToList();

            // Kit lines are not exploded here: as on pick tickets, kits are expanded for outbound
            // orders only, and a work order's kits are built on its production run.
            if (config.AutoGeneratePickTicketOnCreate)
            {
                var added = await AddPickTicketAsync(order, itemLines, orderProcess, facilityId, config.HoldPickTicketsOnCreate, false,
                    _bundleExpansionService, _kitExpansionService, createdBy).ConfigureAwait(false);
                if (added.IsError)
                {
                    // The order and its lines are already tracked at this point, hence the detach
                    // before returning; the uncommitted transaction is rolled back when it is
                    // disposed in finally.
                    DetachOrderGraph(order.Id);
                    return added.Errors;
                }

                pickTicket = added.Value;
            }

            var kitLines = itemLines
                .Where(l => l.FulfillmentTypeSnapshot is FulfillmentType.Kit or FulfillmentType.KitConfigurable)
                .OrderBy(l => l.LineNumber)
                .ToList();

            // Kit lines go on a run only when one was named or the config asks for a new one; a
            // named run is used as is and never replaced.
            if (kitLines.Count > 0 && (productionRun is not null || config.AutoGenerateProductionRunOnCreate))
            {
                productionRun ??= await AddProductionRunAsync(facilityId, createdBy, now).ConfigureAwait(false);
                await AddProductionRunLinesAsync(productionRun, kitLines, createdBy, now).ConfigureAwait(false);
            }
            else
            {
                // Clearing the run means no ProductionRunStateChangedEvent goes out below when no
                // run lines were added, even if a run was named.
                productionRun = null;
            }

            // The history entry is added before the single SaveChangesAsync so it is written
            // together with the order.
            AddHistoryLog(order.OrderNumber, HistoryLogRecordType.OrderCreated, createdBy, order);

            await _db.SaveChangesAsync().ConfigureAwait(false);
            // When the caller already holds a transaction, transaction is null, so nothing is
            // committed or disposed here and the caller's transaction governs.
            if (transaction is not null)
            {
                await transaction.CommitAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            if (transaction is not null)
            {
                await transaction.DisposeAsync().ConfigureAwait(false);
            }
        }

        // Events are published only after the save succeeds, so handlers see stored rows; if the
        // save throws, none go out.
        await _publisher.Publish(new WorkOrderCreatedEvent(order.Id)).ConfigureAwait(false);
        if (pickTicket is not null)
        {
            await _publisher.Publish(new PickTicketCreatedEvent(pickTicket.Id)).ConfigureAwait(false);
        }

        if (productionRun is not null)
        {
            await _publisher.Publish(new ProductionRunStateChangedEvent(productionRun.Id, order.Id)).ConfigureAwait(false);
        }

        if (pickTicket is not null)
        {
            // Statuses are recalculated only when a pick ticket was made. The order is already
            // saved by now, so an error here is returned even though the order exists.
            var recalculated = await RecalculateStatusesCoreAsync([order.Id], true).ConfigureAwait(false);
            if (recalculated.IsError)
            {
                return recalculated.Errors;
            }
        }

        return order.Id;
    }

    /// <summary>
    /// A new Draft run in the facility, numbered after the highest run number ("PRODUCTION001" for
    /// run 1), as the production run service numbers its runs.
    /// </summary>
    private async Task<ProductionRun> AddProductionRunAsync(Guid? facilityId, string createdBy, DateTime now)
    {
        // Max over nullable ints gives null on an empty table instead of throwing, so the first
        // run becomes number 1.
        var maxRunNumber = await _db.ProductionRuns
            .Select(r => (int?)r.RunNumber)
            .MaxAsync()
            .ConfigureAwait(false);
        // The 000 format pads to at least three digits: 7 gives PRODUCTION007, and 1234 gives
        // PRODUCTION1234.
        var nextNumber = (maxRunNumber ?? 0) + 1;

        var run = new ProductionRun
        {
            RunNumber = nextNumber,
            ProductionRunNumber = $"PRODUCTION{nextNumber:000}",
            Status = ProductionRunStatus.Draft,
            FacilityId = facilityId,
            UpdatedBy = createdBy,
            UpdatedDateTime = now,
            CreatedDateTime = now,
        };
        // The run is only added to the context; the caller's SaveChangesAsync writes it together
        // with the order.
        _db.ProductionRuns.Add(run);

        return run;
    }

    /// <summary>
    /// One run line per kit line at its full quantity, numbered after the run's existing lines.
    /// </summary>
    private async Task AddProductionRunLinesAsync(ProductionRun run, IReadOnlyList<ItemOrderLine> kitLines, string createdBy, DateTime now)
    {
        var lineNumber = await _db.ProductionRunLines
            .Where(l => l.ProductionRunId == run.Id)
            .MaxAsync(l => (int?)l.LineNumber)
            .ConfigureAwait(false) ?? 0;

        foreach (var kit in kitLines)
        {
            // Each kit line is copied at its full quantity. ItemMasterId is read with the
            // null-forgiving Value, so a kit line without an item master throws here.
            _db.ProductionRunLines.Add(new ProductionRunLine
            {
                LineNumber = ++lineNumber,
                Quantity = kit.Quantity,
                ItemMasterId = kit.ItemMasterId!.Value,
                OrderLineId = kit.Id,
                ProductionRunId = run.Id,
                SourceItemBomVersionId = kit.SourceItemBomVersionId,
                AssemblyStatus = AssemblyStatus.NotAssembled,
                Notes = kit.Notes,
                BgColor = kit.BgColor,
                FgColor = kit.FgColor,
                UpdatedBy = createdBy,
                UpdatedDateTime = now,
                CreatedDateTime = now,
            });
        }

        // The run is stamped as updated whether it is a new run or an existing named one.
        run.UpdatedBy = createdBy;
        run.UpdatedDateTime = now;
    }
}
