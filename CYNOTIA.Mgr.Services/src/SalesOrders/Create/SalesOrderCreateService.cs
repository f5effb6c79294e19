/*
 * Creates sales orders and adds lines to existing ones. Each order overload checks its inputs and
 * finalizes the order number. It then resolves an optional client and the order process, maps its
 * lines to OrderLineRequest values and passes everything to ProcessCreateAsync. That method
 * rejects a duplicate number, builds the order and its lines, and then stages the order, lines,
 * optional pick ticket and history entry. It saves them together, and only afterwards publishes
 * events and recalculates statuses. The line overloads map one request and delegate to the base
 * ProcessCreateLineAsync with the same item line factory.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.OrderLines;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.Orders;
using CYNOTIA.Mgr.Services.SalesOrders.Core.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Create.Models;

namespace CYNOTIA.Mgr.Services.SalesOrders.Create;

/// <summary>
/// Default implementation of ISalesOrderCreateService. Both create overloads resolve their client,
/// order process and items and save the order, its lines, the optional pick ticket and a history
/// entry in one transaction; SalesOrderCreateEvent goes out after that save.
/// </summary>
public class SalesOrderCreateService : OrderCommandServiceBase, ISalesOrderCreateService
{
    private readonly IItemOrderLineFactory _itemOrderLineFactory;
    /// <summary>
    /// The two expansion services are used only when a pick ticket is generated on create; they are
    /// passed through to AddPickTicketAsync.
    /// </summary>
    private readonly IBundleExpansionService _bundleExpansionService;
    private readonly IKitExpansionService _kitExpansionService;

    public SalesOrderCreateService(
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
    public async Task<ErrorOr<Guid>> CreateAsync(CreateSalesOrderWithIds data, CreateSalesOrderConfig config, string? createdBy)
    {
        // Runs before any database call, and the createdBy! below relies on it having rejected a
        // blank createdBy.
        var check = Check(data, config, createdBy);
        if (check.IsError)
        {
            return check.Errors;
        }

        // The raw client id is used here; any error returns before the client or order process is
        // looked up.
        var orderNumber = await FinalizeOrderNumberAsync(data.OrderNumber, data.ClientId).ConfigureAwait(false);
        if (orderNumber.IsError)
        {
            return orderNumber.Errors;
        }

        // client.Value may be null, which ProcessCreateAsync stores as a null ClientId.
        var client = await ResolveOptionalClientAsync(new NameOrIdData<int>(data.ClientId)).ConfigureAwait(false);
        if (client.IsError)
        {
            return client.Errors;
        }

        var orderProcess = await ResolveOrderProcessOrDefaultAsync(new NameOrIdData<Guid>(data.OrderProcessId), OrderProcessType.Fulfillable).ConfigureAwait(false);
        if (orderProcess.IsError)
        {
            return orderProcess.Errors;
        }

        // Id-based lines keep their Kind, item id, description, amount and currency, and the item
        // number slot is left null.
        var lines = data.OrderLines
            .Select(l => new OrderLineRequest(l.LineNumber, l.Quantity, l.Kind, l.ItemId, null, l.Description, l.Amount, l.Currency,
                l.Notes, l.ExternalId, l.BgColor, l.FgColor, l.KitConfigurationId))
            .ToList();

        return await ProcessCreateAsync(data, orderNumber.Value, client.Value, orderProcess.Value, lines, config, createdBy!).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(CreateSalesOrderWithNames data, CreateSalesOrderConfig config, string? createdBy)
    {
        var check = Check(data, config, createdBy);
        if (check.IsError)
        {
            return check.Errors;
        }

        // A null Client becomes an empty name, so the name form of NameOrIdData is always used in
        // this overload.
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

        var orderProcess = await ResolveOrderProcessOrDefaultAsync(new NameOrIdData<Guid>(data.OrderProcess ?? string.Empty), OrderProcessType.Fulfillable).ConfigureAwait(false);
        if (orderProcess.IsError)
        {
            return orderProcess.Errors;
        }

        // Every named line becomes an Item line with description, amount and currency left null.
        // For example, ItemNumber "A-100" maps to Kind Item, a null ItemId and the item number
        // "A-100".
        var lines = data.OrderLines
            .Select(l => new OrderLineRequest(l.LineNumber, l.Quantity, OrderLineKind.Item, null, l.ItemNumber ?? string.Empty, null, null, null,
                l.Notes, l.ExternalId, l.BgColor, l.FgColor, l.KitConfigurationId))
            .ToList();

        return await ProcessCreateAsync(data, orderNumber.Value, client.Value, orderProcess.Value, lines, config, createdBy!).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(Guid orderId, CreateSalesOrderLineWithIds dataLine, string? createdBy)
    {
        // A null line fails with a validation error before the request is built.
        if (dataLine is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        var request = new OrderLineRequest(dataLine.LineNumber, dataLine.Quantity, dataLine.Kind, dataLine.ItemId, null, dataLine.Description,
            dataLine.Amount, dataLine.Currency, dataLine.Notes, dataLine.ExternalId, dataLine.BgColor, dataLine.FgColor, dataLine.KitConfigurationId);

        // The base routine receives the item line factory and a selector that yields null, and its
        // result is an enumerable of ids.
        return await ProcessCreateLineAsync<SalesOrder>(orderId, request, createdBy, _ => null, _itemOrderLineFactory).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<Guid>>> CreateLineAsync(string orderNumber, string client, CreateSalesOrderLineWithNames dataLine, string? createdBy)
    {
        if (dataLine is null)
        {
            return Error.Validation("General.Validation", "Order line data can't be null.");
        }

        // The order is found by number and client first, and a miss returns the lookup's errors
        // before any line is mapped.
        var orderId = await GetOrderIdAsync<SalesOrder>(orderNumber, client).ConfigureAwait(false);
        if (orderId.IsError)
        {
            return orderId.Errors;
        }

        var request = new OrderLineRequest(dataLine.LineNumber, dataLine.Quantity, OrderLineKind.Item, null, dataLine.ItemNumber ?? string.Empty,
            null, null, null, dataLine.Notes, dataLine.ExternalId, dataLine.BgColor, dataLine.FgColor, dataLine.KitConfigurationId);

        return await ProcessCreateLineAsync<SalesOrder>(orderId.Value, request, createdBy, _ => null, _itemOrderLineFactory).ConfigureAwait(false);
    }

    /// <summary>
    /// createdBy is checked first, so a call with a blank createdBy and null data reports only the
    /// createdBy error.
    /// </summary>
    private static ErrorOr<Success> Check(CreateSalesOrderBase data, CreateSalesOrderConfig config, string? createdBy)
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

    /// <summary>
    /// Order numbers are unique across every order type, so a number used by a work order is a
    /// conflict too. Nothing is added to the context until every line has been built.
    /// </summary>
    private async Task<ErrorOr<Guid>> ProcessCreateAsync(
        AddOrUpdateSalesOrderBase data,
        string orderNumber,
        Client? client,
        OrderProcess? orderProcess,
        IReadOnlyList<OrderLineRequest> lineRequests,
        CreateSalesOrderConfig config,
        string createdBy)
    {
        // This query runs before the entity is built or a transaction is opened.
        if (await _db.Orders.AnyAsync(o => o.OrderNumber == orderNumber).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", $"An order already exists with the order number '{orderNumber}'.");
        }

        // One timestamp feeds CreatedDateTime, UpdatedDateTime and PlacedUtc (when no placed time
        // is given), so they match exactly.
        var now = DateTime.UtcNow;
        // CreateVersion7 gives a time-ordered id. Most null text fields are stored as empty
        // strings, while SalesChannel, Brand, GiftMessage, ShipByUtc and CustomField5 keep null.
        var order = new SalesOrder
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
            SalesChannel = data.SalesChannel,
            Brand = data.Brand,
            GiftMessage = data.GiftMessage,
            PlacedUtc = data.PlacedDateTime ?? now,
            ShipByUtc = data.ShipByDateTime,
            CustomField1 = data.CustomField1 ?? string.Empty,
            CustomField2 = data.CustomField2 ?? string.Empty,
            CustomField3 = data.CustomField3 ?? string.Empty,
            CustomField4 = data.CustomField4 ?? string.Empty,
            CustomField5 = data.CustomField5,
            ClientId = client?.Id,
            OrderProcessId = orderProcess?.Id,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };

        // Lines are linked to the new order through order.Id, and the line numbering switch from
        // the config is forwarded here.
        var lines = await BuildLinesAsync(order.Id, lineRequests, config.AutoGenerateLineNumbersOnNull, null, _itemOrderLineFactory, createdBy).ConfigureAwait(false);
        if (lines.IsError)
        {
            return lines.Errors;
        }

        // The expansion services save as they go, so the order, its lines and its pick ticket are
        // written in one transaction (unless the caller already has one open).
        var transaction = _db.Database.CurrentTransaction is null
            ? await _db.Database.BeginTransactionAsync().ConfigureAwait(false)
            : null;
        // Declared outside the try so the publishing step after the transaction can see the
        // ticket.
        PickTicket? pickTicket = null;
        try
        {
            _db.SalesOrders.Add(order);
            _db.OrderLines.AddRange(lines.Value);

            if (config.AutoGeneratePickTicketOnCreate)
            {
                // Only ItemOrderLine instances go to the pick ticket, so Custom lines never
                // produce pick lines.
                var added = await AddPickTicketAsync(order, lines.Value.OfType<ItemOrderLine>().ToList(), orderProcess, null,
                    config.HoldPickTicketsOnCreate, true, _bundleExpansionService, _kitExpansionService, createdBy).ConfigureAwait(false);
                if (added.IsError)
                {
                    // The staged order graph is detached so a later SaveChangesAsync on this
                    // context won't write it. The finally block then disposes the uncommitted
                    // transaction.
                    DetachOrderGraph(order.Id);
                    return added.Errors;
                }

                pickTicket = added.Value;
            }

            // Added before the save so the history entry is written together with the order.
            AddHistoryLog(order.OrderNumber, HistoryLogRecordType.OrderCreated, createdBy, order);

            await _db.SaveChangesAsync().ConfigureAwait(false);
            // When the caller owns the transaction, committing is left to the caller.
            if (transaction is not null)
            {
                await transaction.CommitAsync().ConfigureAwait(false);
            }
        }
        finally
        {
            // Disposing an uncommitted transaction rolls it back, which covers both the early
            // return and an exception from SaveChangesAsync.
            if (transaction is not null)
            {
                await transaction.DisposeAsync().ConfigureAwait(false);
            }
        }

        // Published only after the save, so handlers can load the order; a failure here doesn't
        // undo the save.
        await _publisher.Publish(new SalesOrderCreateEvent(order.Id)).ConfigureAwait(false);
        if (pickTicket is not null)
        {
            await _publisher.Publish(new PickTicketCreatedEvent(pickTicket.Id)).ConfigureAwait(false);

            // A ticket created on hold puts the order on hold.
            var recalculated = await RecalculateStatusesCoreAsync([order.Id], true).ConfigureAwait(false);
            // The order and ticket are already saved at this point, yet a failure here returns
            // errors instead of the order id.
            if (recalculated.IsError)
            {
                return recalculated.Errors;
            }
        }

        return order.Id;
    }
}
