/*
 * Base for the sales order and work order command services, built on OrderServiceBase; derived
 * services call its helpers with their own order type as TOrder. Order lookups finalize the order
 * number (client prefix when the Customer Portal is on) before querying. Line helpers number,
 * check and build lines without saving, using IItemOrderLineFactory for item lines. The *Core
 * commands load, change and save, then call RecalculateStatusesCoreAsync, which saves again and
 * then publishes events. AddPickTicketAsync adds pick tickets without saving itself, and
 * DetachOrderGraph drops a failed create's pending entities from the context. Header commands
 * stamp the order through Touch.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Abst.Events.SalesOrders;
using CYNOTIA.Mgr.Services.Abst.Events.WorkOrders;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.OrderLines;
using CYNOTIA.Mgr.Services.OrderLines.Validation;
using CYNOTIA.Mgr.Services.OrderProcesses;

namespace CYNOTIA.Mgr.Services.Orders;

/// <summary>
/// What the sales order and work order services share: finding an order by number and client,
/// numbering and checking requested lines, building pick tickets, the header commands (sequence,
/// notes, custom fields), line updates and deletes, and the status recalculation.
/// </summary>
public abstract class OrderCommandServiceBase : OrderServiceBase
{
    /// <summary>
    /// Used to publish events after saves: the batch state change when pick tickets are deleted,
    /// and the picked-complete events from status recalculation.
    /// </summary>
    protected readonly IPublisher _publisher;

    protected OrderCommandServiceBase(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IOrderProcessService orderProcessService,
        IClientService clientService,
        IPublisher publisher)
        : base(db, appSettingsService, orderProcessService, clientService)
    {
        _publisher = publisher;
    }

    #region Lookup

    /// <summary>
    /// Finds the id of the order of type TOrder with the finalized form of orderNumber (client
    /// prefix when the Customer Portal is on).
    /// </summary>
    protected async Task<ErrorOr<Guid>> GetOrderIdAsync<TOrder>(string orderNumber, string client)
        where TOrder : Order
    {
        // The number is finalized with the client first, so the query below compares against the
        // stored form of the order number.
        var finalOrderNumber = await FinalizeOrderNumberAsync(orderNumber, client).ConfigureAwait(false);
        if (finalOrderNumber.IsError)
        {
            return finalOrderNumber.Errors;
        }

        var number = finalOrderNumber.Value;
        // The id is selected as nullable, so no match yields null rather than an empty Guid.
        var orderId = await _db.Set<TOrder>()
            .AsNoTracking()
            .Where(o => o.OrderNumber == number)
            .Select(o => (Guid?)o.Id)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (orderId is null)
        {
            return Error.NotFound("General.NotFound", $"Could not find order '{number}'.");
        }

        return orderId.Value;
    }

    /// <summary>
    /// Returns true or false for an order of type TOrder with the finalized number. Errors come
    /// only from finalizing the number.
    /// </summary>
    protected async Task<ErrorOr<bool>> OrderExistsCoreAsync<TOrder>(string orderNumber, string client)
        where TOrder : Order
    {
        var finalOrderNumber = await FinalizeOrderNumberAsync(orderNumber, client).ConfigureAwait(false);
        if (finalOrderNumber.IsError)
        {
            return finalOrderNumber.Errors;
        }

        var number = finalOrderNumber.Value;
        return await _db.Set<TOrder>().AnyAsync(o => o.OrderNumber == number).ConfigureAwait(false);
    }

    /// <summary>
    /// Finalizes the order number for a client given by id: the id form of FinalizeOrderNumberAsync.
    /// With the Customer Portal off the number is returned as given and the client isn't read.
    /// </summary>
    protected async Task<ErrorOr<string>> FinalizeOrderNumberAsync(string orderNumber, int? clientId)
    {
        // A blank number is rejected before the settings are read.
        if (string.IsNullOrWhiteSpace(orderNumber))
        {
            return Error.Validation("General.Validation", "Order number can't be blank.");
        }

        // Missing settings are reported as a failure rather than treated as portal off.
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (settings is null)
        {
            return Error.Failure("General.Failure", "Failed to retrieve app settings.");
        }

        // With the portal off, clientId is ignored, even when it is null.
        if (!settings.CustomerPortal)
        {
            return orderNumber;
        }

        // With the portal on, the client must resolve. Its result then builds the stored order
        // number through IClientService.GetClientOrderNumber.
        var clientResult = await ResolveClientAsync(new NameOrIdData<int>(clientId)).ConfigureAwait(false);
        if (clientResult.IsError)
        {
            return clientResult.Errors;
        }

        return _clientService.GetClientOrderNumber(clientResult.Value, orderNumber);
    }

    /// <summary>
    /// Resolves an optional client: a blank name or a null id gives null, anything else must exist.
    /// </summary>
    protected async Task<ErrorOr<Client?>> ResolveOptionalClientAsync(NameOrIdData<int> data)
    {
        // Nothing requested gives a null client instead of an error. A name of spaces counts as
        // nothing when the data is by name, and a null id counts as nothing when it is by id.
        if (data.IsNamedData ? string.IsNullOrWhiteSpace(data.Name) : !data.Id.HasValue)
        {
            return (Client?)null;
        }

        var client = await ResolveClientAsync(data).ConfigureAwait(false);
        if (client.IsError)
        {
            return client.Errors;
        }

        return client.Value;
    }

    /// <summary>
    /// The order process to use: the one requested (which must be of the expected type), else the
    /// default of that type in the app settings, else none.
    /// </summary>
    protected async Task<ErrorOr<OrderProcess?>> ResolveOrderProcessOrDefaultAsync(NameOrIdData<Guid> data, OrderProcessType expectedType)
    {
        // The same test as ResolveOptionalClientAsync decides whether a process was asked for.
        var requested = data.IsNamedData ? !string.IsNullOrWhiteSpace(data.Name) : data.Id.HasValue;
        if (requested)
        {
            // Errors from resolving the requested process are returned unchanged; no fallback to
            // the default happens.
            var resolved = await ResolveOrderProcessAsync(data, expectedType).ConfigureAwait(false);
            if (resolved.IsError)
            {
                return resolved.Errors;
            }

            return resolved.Value;
        }

        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        // WorkOrder uses the work order default, and any other type uses the fulfillable default.
        // Null settings means no default.
        var defaultId = expectedType == OrderProcessType.WorkOrder
            ? settings?.DefaultWorkOrderProcessId
            : settings?.DefaultFulfillableOrderProcessId;

        if (defaultId is not Guid id)
        {
            return (OrderProcess?)null;
        }

        // A default id that no longer finds a process returns NotFound, not null.
        var result = await _orderProcessService.GetOrderProcessAsync(id).ConfigureAwait(false);
        if (result.IsError)
        {
            return result.Errors;
        }

        return result.Value;
    }

    #endregion

    #region Lines

    /// <summary>
    /// Checks the requested lines and gives each its line number, in request order. A null number
    /// is numbered after the highest number in the request when autoGenerate is on, and is an error
    /// otherwise.
    /// </summary>
    protected static ErrorOr<List<int>> NumberLines(IReadOnlyList<(int? LineNumber, int Quantity)> lines, bool autoGenerate)
    {
        // A null or empty request is an error.
        if (lines is null || lines.Count == 0)
        {
            return Error.Validation("General.Validation", "Order can't be created without lines.");
        }

        var lineNumbers = new HashSet<int>();
        foreach (var (lineNumber, quantity) in lines)
        {
            // Lines are checked in request order and the first problem is returned.
            if (quantity < 1)
            {
                return Error.Validation("General.Validation", "Order line quantity must be greater than zero.");
            }

            if (lineNumber is null)
            {
                if (!autoGenerate)
                {
                    return Error.Validation("General.Validation", "Order line number is required.");
                }

                // Unnumbered lines are skipped here and numbered after the loop, once the highest
                // explicit number is known.
                continue;
            }

            if (lineNumber < 1)
            {
                return Error.Validation("General.Validation", "Order line number must be greater than zero.");
            }

            // HashSet.Add returns false for a number already seen, which marks a duplicate.
            if (!lineNumbers.Add(lineNumber.Value))
            {
                return Error.Validation("General.Validation", $"Order line numbers must be unique, found duplicate line number {lineNumber}.");
            }
        }

        // Unnumbered lines continue from the highest explicit number, in request order. Requested
        // 3, null, 1, null gives 3, 4, 1, 5; all null gives 1, 2, 3 and so on.
        var next = lineNumbers.Count == 0 ? 0 : lineNumbers.Max();
        return lines.Select(l => l.LineNumber ?? ++next).ToList();
    }

    /// <summary>
    /// Numbers, checks and builds the requested lines of a new order (not added to the context):
    /// item lines through the factory, with their items looked up by id or by number.
    /// </summary>
    internal async Task<ErrorOr<List<OrderLine>>> BuildLinesAsync(
        Guid orderId,
        IReadOnlyList<OrderLineRequest> requests,
        bool autoGenerateLineNumbers,
        Guid? facilityId,
        IItemOrderLineFactory factory,
        string createdBy)
    {
        // A null request list becomes empty and fails in NumberLines, so requests is not null past
        // this check.
        var numbers = NumberLines(requests?.Select(r => (r.LineNumber, r.Quantity)).ToList() ?? [], autoGenerateLineNumbers);
        if (numbers.IsError)
        {
            return numbers.Errors;
        }

        // Only item lines need an item; other kinds are built as custom lines with no item.
        var itemRequests = requests!.Where(r => r.Kind == OrderLineKind.Item).ToList();
        var byId = new Dictionary<int, ItemMaster>();
        var byNumber = new Dictionary<string, ItemMaster>();

        // An item number, when present, wins over ItemId. A missing ItemId is looked up as 0 and
        // reported as a missing id if no item has it.
        var ids = itemRequests.Where(r => r.ItemNumber is null).Select(r => r.ItemId ?? 0).ToList();
        if (ids.Count > 0)
        {
            // Every id is loaded in one query, and any missing id fails the whole set before a
            // line is built.
            var items = await LoadItemsByIdAsync(ids).ConfigureAwait(false);
            if (items.IsError)
            {
                return items.Errors;
            }

            byId = items.Value;
        }

        var itemNumbers = itemRequests.Where(r => r.ItemNumber is not null).Select(r => r.ItemNumber!).ToList();
        if (itemNumbers.Count > 0)
        {
            var items = await LoadItemsByNumberAsync(itemNumbers).ConfigureAwait(false);
            if (items.IsError)
            {
                return items.Errors;
            }

            byNumber = items.Value;
        }

        var lines = new List<OrderLine>();
        // numbers.Value[i] belongs to requests[i] because NumberLines returns numbers in request
        // order.
        for (var i = 0; i < requests!.Count; i++)
        {
            var request = requests[i];
            // The item is found by the same key rule used when loading, so the dictionary lookups
            // find their entries. The first failing line ends the loop and earlier built lines are
            // discarded.
            var line = await BuildLineAsync(orderId, numbers.Value[i], request,
                request.Kind == OrderLineKind.Item ? (request.ItemNumber is null ? byId[request.ItemId ?? 0] : byNumber[request.ItemNumber]) : null,
                facilityId, factory, createdBy).ConfigureAwait(false);
            if (line.IsError)
            {
                return line.Errors;
            }

            lines.Add(line.Value);
        }

        return lines;
    }

    /// <summary>
    /// Builds one line: a custom line when item is null, else an item line through the factory.
    /// </summary>
    internal static async Task<ErrorOr<OrderLine>> BuildLineAsync(
        Guid orderId,
        int lineNumber,
        OrderLineRequest request,
        ItemMaster? item,
        Guid? facilityId,
        IItemOrderLineFactory factory,
        string createdBy)
    {
        // Rechecked here because ProcessCreateLineAsync calls this without going through
        // NumberLines.
        if (request.Quantity < 1)
        {
            return Error.Validation("General.Validation", "Order line quantity must be greater than zero.");
        }

        // A null item yields a custom line; BuildLinesAsync passes null for every request that is
        // not an item line.
        if (item is null)
        {
            var custom = BuildCustomLine(orderId, lineNumber, request.Quantity, request.Description, request.Amount, request.Currency,
                request.Notes, request.ExternalId, request.BgColor, request.FgColor, createdBy);
            return custom.IsError ? custom.Errors : custom.Value;
        }

        // No SourceItemBomVersionId or LotId is set, so for bundle and kit items the factory
        // resolves the active BOM version for facilityId.
        var itemLine = await factory.BuildAsync(item, orderId, lineNumber, request.Quantity, new BuildItemOrderLineOptions
        {
            Notes = request.Notes,
            ExternalId = request.ExternalId,
            BgColor = request.BgColor,
            FgColor = request.FgColor,
            KitConfigurationId = request.KitConfigurationId,
            FacilityId = facilityId,
            CreatedBy = createdBy,
        }).ConfigureAwait(false);

        return itemLine.IsError ? itemLine.Errors : itemLine.Value;
    }

    /// <summary>
    /// Adds one line to an order that is not complete, then recalculates the order's statuses.
    /// </summary>
    private protected async Task<ErrorOr<IEnumerable<Guid>>> ProcessCreateLineAsync<TOrder>(
        Guid orderId, OrderLineRequest request, string? createdBy, Func<TOrder, Guid?> facilityOf, IItemOrderLineFactory itemOrderLineFactory)
        where TOrder : Order
    {
        // Checks run in order (creator, order, completeness, line number, item), and nothing is
        // saved until all pass.
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return Error.Validation("General.Validation", "Created by can't be blank.");
        }

        var order = await _db.Set<TOrder>().FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Only Complete blocks new lines; OnHold and InProgress orders still accept them.
        if (order.Status == OrderStatus.Complete)
        {
            return Error.Conflict("General.Conflict", $"Order {order.OrderNumber} is complete and can't take new lines.");
        }

        // A requested number must be free on the order; otherwise the number is the highest
        // existing one plus one.
        var lineNumber = await NextLineNumberAsync(order.Id, request.LineNumber).ConfigureAwait(false);
        if (lineNumber.IsError)
        {
            return lineNumber.Errors;
        }

        ItemMaster? item = null;
        if (request.Kind == OrderLineKind.Item)
        {
            if (request.ItemNumber is null)
            {
                var items = await LoadItemsByIdAsync([request.ItemId ?? 0]).ConfigureAwait(false);
                if (items.IsError)
                {
                    return items.Errors;
                }

                // After a successful load of one id, the dictionary holds exactly one item, so
                // Single does not throw.
                item = items.Value.Values.Single();
            }
            else
            {
                var items = await LoadItemsByNumberAsync([request.ItemNumber]).ConfigureAwait(false);
                if (items.IsError)
                {
                    return items.Errors;
                }

                item = items.Value.Values.Single();
            }
        }

        // facilityOf lets the derived service say where its order type keeps the facility used for
        // BOM resolution.
        var line = await BuildLineAsync(order.Id, lineNumber.Value, request, item, facilityOf(order), itemOrderLineFactory, createdBy).ConfigureAwait(false);
        if (line.IsError)
        {
            return line.Errors;
        }

        // The line is saved before the recalculation, so an error from the recalculation is
        // returned with the line already stored.
        _db.OrderLines.Add(line.Value);
        Touch(order, createdBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        var recalculated = await RecalculateStatusesCoreAsync([order.Id], true).ConfigureAwait(false);
        if (recalculated.IsError)
        {
            return recalculated.Errors;
        }

        // The new line's id is returned as a one-element sequence.
        return new[] { line.Value.Id };
    }

    /// <summary>
    /// The next line number of an existing order, or the requested one when it is free.
    /// </summary>
    protected async Task<ErrorOr<int>> NextLineNumberAsync(Guid orderId, int? requested)
    {
        if (requested is int lineNumber)
        {
            if (lineNumber < 1)
            {
                return Error.Validation("General.Validation", "Order line number must be greater than zero.");
            }

            if (await _db.OrderLines.AnyAsync(l => l.OrderId == orderId && l.LineNumber == lineNumber).ConfigureAwait(false))
            {
                return Error.Conflict("General.Conflict", $"Order line number {lineNumber} already exists on the order.");
            }

            return lineNumber;
        }

        var max = await _db.OrderLines
            .Where(l => l.OrderId == orderId)
            .MaxAsync(l => (int?)l.LineNumber)
            .ConfigureAwait(false);

        return (max ?? 0) + 1;
    }

    protected async Task<ErrorOr<Dictionary<int, ItemMaster>>> LoadItemsByIdAsync(IEnumerable<int> itemIds)
    {
        // Items are read once per distinct id and without tracking; built lines refer to them only
        // by id.
        var ids = itemIds.Distinct().ToList();
        var items = await _db.ItemMasters
            .AsNoTracking()
            .Where(i => ids.Contains(i.Id))
            .ToDictionaryAsync(i => i.Id)
            .ConfigureAwait(false);

        // Every id not found is listed in a single error.
        var missing = ids.Where(id => !items.ContainsKey(id)).ToList();
        if (missing.Count > 0)
        {
            return Error.NotFound("General.NotFound", $"Could not find items with the following IDs: {string.Join(", ", missing)}.");
        }

        return items;
    }

    protected async Task<ErrorOr<Dictionary<string, ItemMaster>>> LoadItemsByNumberAsync(IEnumerable<string> itemNumbers)
    {
        var numbers = itemNumbers.Distinct().ToList();
        // Duplicates are removed before the blank check, and a blank number fails the whole lookup
        // before any query.
        if (numbers.Any(string.IsNullOrWhiteSpace))
        {
            return Error.Validation("General.Validation", "Item number can't be blank.");
        }

        var items = await _db.ItemMasters
            .AsNoTracking()
            .Where(i => numbers.Contains(i.ItemNumber))
            .ToListAsync()
            .ConfigureAwait(false);

        // Grouping keeps the first item when several share a number, where a plain ToDictionary
        // would throw on the repeated key.
        var byNumber = items
            .GroupBy(i => i.ItemNumber)
            .ToDictionary(g => g.Key, g => g.First());

        var missing = numbers.Where(n => !byNumber.ContainsKey(n)).ToList();
        if (missing.Count > 0)
        {
            return Error.NotFound("General.NotFound", $"Could not find items with the following item numbers: {string.Join(", ", missing)}.");
        }

        return byNumber;
    }

    /// <summary>
    /// A custom (charge) line. Amount is per unit in major units and stored in minor units (cents).
    /// </summary>
    protected static ErrorOr<CustomOrderLine> BuildCustomLine(
        Guid orderId,
        int lineNumber,
        int quantity,
        string? description,
        decimal? amount,
        string? currency,
        string? notes,
        string? externalId,
        string? bgColor,
        string? fgColor,
        string createdBy)
    {
        // The description is the only required field; a missing amount becomes zero and a missing
        // currency an empty string.
        if (string.IsNullOrWhiteSpace(description))
        {
            return OrderLineInvariantErrors.CustomDescriptionRequired;
        }

        var now = DateTime.UtcNow;
        return new CustomOrderLine
        {
            OrderId = orderId,
            LineNumber = lineNumber,
            Quantity = quantity,
            Description = description,
            AmountDelta = new Money(ToMinorUnits(amount ?? 0m), currency ?? string.Empty),
            Notes = notes,
            ExternalId = externalId,
            BgColor = bgColor,
            FgColor = fgColor,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };
    }

    /// <summary>
    /// Multiplies by 100 and rounds halves away from zero: 12.345 becomes 1235, and -0.005 becomes
    /// -1.
    /// </summary>
    protected static long ToMinorUnits(decimal amount) =>
        (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Updates an item line of an order of type TOrder. The quantity can't go below what is already
    /// on pick tickets; a new line number must be free on the order.
    /// </summary>
    protected async Task<ErrorOr<Success>> UpdateItemLineCoreAsync<TOrder>(
        Guid lineId,
        int? lineNumber,
        int quantity,
        string? notes,
        string? externalId,
        string? bgColor,
        string? fgColor)
        where TOrder : Order
    {
        // Pick ticket lines are included for the quantity check. The order-type filter makes a
        // line from an order of another type come back as NotFound.
        var line = await _db.ItemOrderLines
            .Include(l => l.PickTicketLines)
            .FirstOrDefaultAsync(l => l.Id == lineId && l.Order is TOrder)
            .ConfigureAwait(false);

        if (line is null)
        {
            return Error.NotFound("General.NotFound", "Could not find order line.");
        }

        // The number and quantity checks run before the pick ticket check.
        var lineCheck = await CheckLineChangeAsync(line, lineNumber, quantity).ConfigureAwait(false);
        if (lineCheck.IsError)
        {
            return lineCheck.Errors;
        }

        // The sum of quantities on pick ticket lines is the floor: with 10 on tickets, 8 is
        // refused and 10 is accepted.
        var onPickTickets = line.PickTicketLines.Sum(ptl => ptl.Quantity);
        if (quantity < onPickTickets)
        {
            return Error.Conflict("General.Conflict", $"Order line quantity can't be less than the {onPickTickets} already on pick tickets.");
        }

        // A null number keeps the current one.
        line.LineNumber = lineNumber ?? line.LineNumber;
        line.Quantity = quantity;
        line.Notes = notes;
        line.ExternalId = externalId;
        line.BgColor = bgColor;
        line.FgColor = fgColor;
        line.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The recalculation's result becomes this method's result.
        return await RecalculateStatusesCoreAsync([line.OrderId], true).ConfigureAwait(false);
    }

    /// <summary>
    /// A new number is checked only when it differs from the current one, so resending the same
    /// number needs no query.
    /// </summary>
    protected async Task<ErrorOr<Success>> CheckLineChangeAsync(OrderLine line, int? lineNumber, int quantity)
    {
        if (quantity < 1)
        {
            return Error.Validation("General.Validation", "Order line quantity must be greater than zero.");
        }

        if (lineNumber is int number && number != line.LineNumber)
        {
            if (number < 1)
            {
                return Error.Validation("General.Validation", "Order line number must be greater than zero.");
            }

            if (await _db.OrderLines.AnyAsync(l => l.OrderId == line.OrderId && l.LineNumber == number && l.Id != line.Id).ConfigureAwait(false))
            {
                return Error.Conflict("General.Conflict", $"Order line number {number} already exists on the order.");
            }
        }

        return Result.Success;
    }

    /// <summary>
    /// Deletes order lines of orders of type TOrder together with their pick ticket lines; a pick
    /// ticket left without lines is deleted too. Refused when a line is being picked on a device or
    /// is on a consolidation.
    /// </summary>
    protected async Task<ErrorOr<Success>> DeleteLinesCoreAsync<TOrder>(IEnumerable<Guid> orderLineIds)
        where TOrder : Order
    {
        // Duplicates are removed so the count check below compares distinct ids.
        var ids = orderLineIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "Specify at least one order line to delete.");
        }

        // Only id and order id are read. The type filter makes lines of other order types count as
        // missing.
        var lines = await _db.OrderLines
            .Where(l => ids.Contains(l.Id) && l.Order is TOrder)
            .Select(l => new { l.Id, l.OrderId })
            .ToListAsync()
            .ConfigureAwait(false);

        // Any id not found (or of another order type) fails the call and is listed in the error.
        if (lines.Count != ids.Count)
        {
            var missing = ids.Except(lines.Select(l => l.Id));
            return Error.NotFound("General.NotFound", $"Could not find order lines with the following IDs: {string.Join(", ", missing)}.");
        }

        // A query that is not run yet, reused by the checks and the ticket id lookup below.
        var pickTicketLines = _db.PickTicketLines.Where(ptl => ids.Contains(ptl.OrderLineId));
        // The three refusals (active on a device, on a consolidation, on a production run) all run
        // before anything is removed.
        if (await pickTicketLines.AnyAsync(ptl => ptl.PickActive).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "An order line is active on a device.");
        }

        if (await _db.PickTicketConsolidationLines.AnyAsync(cl => ids.Contains(cl.PickTicketLine.OrderLineId)).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "An order line is on a consolidation.");
        }

        if (await _db.ProductionRunLines.AnyAsync(prl => ids.Contains(prl.OrderLineId)).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "An order line is on a production run.");
        }

        // The ticket ids are read before the lines are removed, since afterwards the lines no
        // longer lead to their tickets.
        var ticketIds = await pickTicketLines.Select(ptl => ptl.PickTicketId).Distinct().ToListAsync().ConfigureAwait(false);

        // Pick ticket lines are removed before the order lines they point to, and both go in one
        // save.
        await OrderGraphRemoval.RemovePickTicketLinesAsync(_db, ptl => ids.Contains(ptl.OrderLineId)).ConfigureAwait(false);
        await OrderGraphRemoval.RemoveOrderLinesAsync(_db, ids).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Tickets that lost every line go as well.
        var emptyTicketIds = await _db.PickTickets
            .Where(pt => ticketIds.Contains(pt.Id) && !pt.PickTicketLines.Any())
            .Select(pt => pt.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // Only tickets left with no lines are removed; tickets still holding other lines stay. The
        // second save runs only when there are some.
        if (emptyTicketIds.Count > 0)
        {
            await OrderGraphRemoval.RemovePickTicketsAsync(_db, emptyTicketIds).ConfigureAwait(false);
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        // Statuses are recalculated for every order that lost a line.
        return await RecalculateStatusesCoreAsync(lines.Select(l => l.OrderId), true).ConfigureAwait(false);
    }

    #endregion

    #region Pick tickets

    /// <summary>
    /// Adds a pick ticket for the order's item lines: numbered after the order's existing tickets,
    /// its processes taken from the order process, on hold when asked. A plain line becomes one
    /// pick ticket line for its full quantity; a bundle line is expanded into its components by
    /// IBundleExpansionService, and a kit line by IKitExpansionService when explodeKits is set (as
    /// the pick ticket create service does for outbound orders only). The expansion services save
    /// as they go, so callers run this inside their transaction.
    /// </summary>
    protected async Task<ErrorOr<PickTicket?>> AddPickTicketAsync(
        Order order,
        IReadOnlyList<ItemOrderLine> lines,
        OrderProcess? orderProcess,
        Guid? facilityId,
        bool onHold,
        bool explodeKits,
        IBundleExpansionService bundleExpansionService,
        IKitExpansionService kitExpansionService,
        string createdBy)
    {
        // An empty line list returns null without adding a ticket or using up a ticket number.
        if (lines.Count == 0)
        {
            return (PickTicket?)null;
        }

        // The number continues from the order's highest ticket number. With tickets 1 and 3 the
        // next is 4, named like A1-PT-4 for order A1.
        var existingMax = await _db.PickTickets
            .Where(pt => pt.OrderId == order.Id)
            .MaxAsync(pt => (int?)pt.TicketNumber)
            .ConfigureAwait(false);

        var ticketNumber = (existingMax ?? 0) + 1;
        var now = DateTime.UtcNow;
        // The ticket copies the order's sequence, notes and custom fields. A null process leaves
        // the picking and allocation process ids null.
        var pickTicket = new PickTicket
        {
            TicketNumber = ticketNumber,
            PickTicketNumber = $"{order.OrderNumber}-PT-{ticketNumber}",
            Status = onHold ? PickTicketStatus.OnHold : PickTicketStatus.Available,
            Sequence = order.Sequence,
            Notes = order.Notes,
            CustomField1 = order.CustomField1,
            CustomField2 = order.CustomField2,
            CustomField3 = order.CustomField3,
            CustomField4 = order.CustomField4,
            CustomField5 = order.CustomField5,
            OrderId = order.Id,
            FacilityId = facilityId,
            PickingProcessId = orderProcess?.PickingProcessId,
            AllocationProcessId = orderProcess?.AllocationProcessId,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now,
        };
        // The ticket is added before its lines so the expansion services receive a ticket already
        // in the context.
        _db.PickTickets.Add(pickTicket);

        // Lines are handled in line-number order, whatever order the caller passed.
        foreach (var line in lines.OrderBy(l => l.LineNumber))
        {
            // Stays null for plain lines. A non-null value means an expansion service produced the
            // ticket's lines for this order line.
            ErrorOr<IReadOnlyList<PickTicketLine>>? expanded = null;
            if (line.FulfillmentTypeSnapshot == FulfillmentType.Bundle)
            {
                expanded = await bundleExpansionService.ExpandBundleLineAsync(line, pickTicket).ConfigureAwait(false);
            }
            else if (explodeKits && line.FulfillmentTypeSnapshot is FulfillmentType.Kit or FulfillmentType.KitConfigurable)
            {
                expanded = await kitExpansionService.ExpandKitLineAsync(line, pickTicket).ConfigureAwait(false);
            }

            // The first expansion error is returned. The ticket and the lines added so far remain
            // in the context, which is what DetachOrderGraph drops for a failed create.
            if (expanded is { IsError: true } failed)
            {
                return failed.Errors;
            }

            if (expanded is null)
            {
                // A plain line maps one to one to a pick ticket line and keeps its number,
                // quantity, pick status, lot and serial.
                _db.PickTicketLines.Add(new PickTicketLine
                {
                    LineNumber = line.LineNumber,
                    Quantity = line.Quantity,
                    PickStatus = line.PickStatus,
                    Notes = line.Notes,
                    BgColor = line.BgColor,
                    FgColor = line.FgColor,
                    LotId = line.LotId,
                    SerialId = line.SerialId,
                    ItemMasterId = line.ItemMasterId!.Value,
                    PickTicketId = pickTicket.Id,
                    OrderLineId = line.Id,
                    UpdatedBy = createdBy,
                    CreatedDateTime = now,
                    UpdatedDateTime = now,
                });
            }
        }

        // A history entry is added under the ticket number; the caller's save stores it with the
        // ticket.
        AddHistoryLog(pickTicket.PickTicketNumber, HistoryLogRecordType.PickTicketCreated, createdBy, order);

        return pickTicket;
    }

    /// <summary>
    /// Forgets the entities a failed create added for the order, so a later save of the same
    /// context doesn't store them.
    /// </summary>
    protected void DetachOrderGraph(Guid orderId)
    {
        // The order's tracked ticket ids are collected first so their lines can be matched by
        // PickTicketId alone.
        var pickTicketIds = _db.ChangeTracker.Entries<PickTicket>().Where(e => e.Entity.OrderId == orderId).Select(e => e.Entity.Id).ToHashSet();
        // ToList takes a snapshot, so changing entry states does not disturb the enumeration.
        foreach (var entry in _db.ChangeTracker.Entries().ToList())
        {
            // Orders, lines and tickets are matched by order id. Production runs, their lines and
            // history logs are matched only by being Added, so every such pending insert in the
            // context is dropped, whichever order it belongs to.
            var ours = entry.Entity switch
            {
                Order o => o.Id == orderId,
                OrderLine l => l.OrderId == orderId,
                PickTicket pt => pt.OrderId == orderId,
                PickTicketLine ptl => pickTicketIds.Contains(ptl.PickTicketId),
                ProductionRunLine prl => entry.State == EntityState.Added,
                ProductionRun run => entry.State == EntityState.Added,
                HistoryLog => entry.State == EntityState.Added,
                _ => false,
            };

            if (ours)
            {
                // A detached Added entity is never inserted by a later save.
                entry.State = EntityState.Detached;
            }
        }
    }

    /// <summary>
    /// Deletes pick tickets of one order with their lines and picks. Refused when a ticket is being
    /// picked on a device or sits on a consolidation.
    /// </summary>
    protected async Task<ErrorOr<Success>> DeletePickTicketsCoreAsync<TOrder>(Guid orderId, IEnumerable<Guid> pickTicketIds, string? deletedBy)
        where TOrder : Order
    {
        // Duplicates are removed so the count check compares distinct ids.
        var ids = pickTicketIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "Specify at least one pick ticket to delete.");
        }

        // The order must exist as TOrder, so a ticket of an order of another type is refused here.
        if (!await _db.Set<TOrder>().AnyAsync(o => o.Id == orderId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Filtering on orderId makes a ticket of a different order count as missing. Lines are
        // included for the PickActive check.
        var pickTickets = await _db.PickTickets
            .Include(pt => pt.PickTicketLines)
            .Where(pt => ids.Contains(pt.Id) && pt.OrderId == orderId)
            .ToListAsync()
            .ConfigureAwait(false);

        if (pickTickets.Count != ids.Count)
        {
            var missing = ids.Except(pickTickets.Select(pt => pt.Id));
            return Error.NotFound("General.NotFound", $"Could not find pick tickets of the order with the following IDs: {string.Join(", ", missing)}.");
        }

        // The error names the first ticket with a line active on a device; nothing is removed.
        var active = pickTickets.FirstOrDefault(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive));
        if (active is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {active.PickTicketNumber} is active on a device.");
        }

        // A ticket on a consolidation is refused next, again before any removal.
        var consolidated = pickTickets.FirstOrDefault(pt => pt.PickTicketConsolidationId.HasValue);
        if (consolidated is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {consolidated.PickTicketNumber} is on a consolidation.");
        }

        // Batch ids are taken before removal so the event below can name the batches afterwards.
        var batchIds = pickTickets.Where(pt => pt.BatchId.HasValue).Select(pt => pt.BatchId!.Value).Distinct().ToList();

        await OrderGraphRemoval.RemovePickTicketsAsync(_db, ids).ConfigureAwait(false);
        foreach (var pickTicket in pickTickets)
        {
            // History entries get no order, so their custom fields are left null.
            AddHistoryLog(pickTicket.PickTicketNumber, HistoryLogRecordType.PickTicketDeleted, deletedBy, null);
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        if (batchIds.Count > 0)
        {
            // The batch event goes out after the save, and only when a deleted ticket belonged to
            // a batch.
            await _publisher.Publish(new Abst.Events.PickTicketBatches.PickTicketBatchStateChangedEvent(batchIds)).ConfigureAwait(false);
        }

        return await RecalculateStatusesCoreAsync([orderId], true).ConfigureAwait(false);
    }

    #endregion

    #region Header commands

    /// <summary>
    /// Any int is accepted as the sequence; only the order's existence is checked.
    /// </summary>
    protected async Task<ErrorOr<Success>> ChangeSequenceCoreAsync<TOrder>(Guid orderId, int sequence, string? updatedBy)
        where TOrder : Order
    {
        var order = await _db.Set<TOrder>().FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        order.Sequence = sequence;
        Touch(order, updatedBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    protected async Task<ErrorOr<Success>> SetNoteCoreAsync<TOrder>(Guid orderId, string? notes, string? updatedBy)
        where TOrder : Order
    {
        var order = await _db.Set<TOrder>().FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Null notes are stored as an empty string.
        order.Notes = notes ?? string.Empty;
        Touch(order, updatedBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The field is chosen by the command string "setCustomField1" to "setCustomField5", as on pick
    /// tickets; CustomField5 is a date, so its value must parse as one. An unmatched string changes
    /// nothing and still succeeds.
    /// </summary>
    protected async Task<ErrorOr<Success>> SetCustomFieldCoreAsync<TOrder>(Guid orderId, string value, string customField, string? updatedBy)
        where TOrder : Order
    {
        var order = await _db.Set<TOrder>().FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // The command string must match exactly, including case.
        switch (customField)
        {
            case "setCustomField1":
                order.CustomField1 = value;
                break;
            case "setCustomField2":
                order.CustomField2 = value;
                break;
            case "setCustomField3":
                order.CustomField3 = value;
                break;
            case "setCustomField4":
                order.CustomField4 = value;
                break;
            case "setCustomField5":
                // Parsed with the invariant culture, and a value with an offset is converted to
                // UTC. An unparsable value returns before Touch, so nothing is saved.
                if (!DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out var date))
                {
                    return Error.Validation("General.Validation", $"Custom field 5 expects a date. Instead, got '{value}'.");
                }

                order.CustomField5 = date;
                break;
        }

        Touch(order, updatedBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// Same matching as the setter with the "clearCustomField1" to "clearCustomField5" strings. The
    /// text fields are not nullable on the order, so they are cleared to empty.
    /// </summary>
    protected async Task<ErrorOr<Success>> ClearCustomFieldCoreAsync<TOrder>(Guid orderId, string customField, string? updatedBy)
        where TOrder : Order
    {
        var order = await _db.Set<TOrder>().FirstOrDefaultAsync(o => o.Id == orderId).ConfigureAwait(false);
        if (order is null)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // An unmatched string falls through, yet the order is still touched and saved.
        switch (customField)
        {
            case "clearCustomField1":
                order.CustomField1 = string.Empty;
                break;
            case "clearCustomField2":
                order.CustomField2 = string.Empty;
                break;
            case "clearCustomField3":
                order.CustomField3 = string.Empty;
                break;
            case "clearCustomField4":
                order.CustomField4 = string.Empty;
                break;
            case "clearCustomField5":
                order.CustomField5 = null;
                break;
        }

        Touch(order, updatedBy);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// A blank updatedBy leaves the previous UpdatedBy in place; the update time is always
    /// refreshed.
    /// </summary>
    protected static void Touch(Order order, string? updatedBy)
    {
        if (!string.IsNullOrWhiteSpace(updatedBy))
        {
            order.UpdatedBy = updatedBy;
        }

        order.UpdatedDateTime = DateTime.UtcNow;
    }

    #endregion

    #region Statuses

    /// <summary>
    /// Recomputes each item line's pick status from its picks and the order's status from its lines
    /// and pick tickets: a Complete order stays Complete; an order whose tickets are all on hold is
    /// OnHold; any picking makes it InProgress; otherwise Available. When every item line is picked
    /// the order is stamped picked-complete and the picked-complete event of its type goes out.
    /// With skipMissing off, an id without an order is NotFound.
    /// </summary>
    protected async Task<ErrorOr<Success>> RecalculateStatusesCoreAsync(IEnumerable<Guid> orderIds, bool skipMissing)
    {
        // Duplicate ids are collapsed; an empty list is an error.
        var ids = orderIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "Specify at least one order to recalculate.");
        }

        // Orders are loaded with tracking, and their tickets and lines are included so statuses
        // can be computed and saved here.
        var orders = await _db.Orders
            .Include(o => o.PickTickets)
            .Include(o => o.OrderLines)
            .Where(o => ids.Contains(o.Id))
            .ToListAsync()
            .ConfigureAwait(false);

        // With skipMissing on, ids without an order are dropped silently.
        if (!skipMissing && orders.Count != ids.Count)
        {
            return Error.NotFound("General.NotFound", "Can't find order.");
        }

        // Picked quantities are summed per order line across all tickets of the requested orders,
        // in one grouped query.
        var pickedByLine = await _db.Picks
            .Where(p => ids.Contains(p.PickTicketLine.PickTicket.OrderId))
            .GroupBy(p => p.PickTicketLine.OrderLineId)
            .Select(g => new { OrderLineId = g.Key, Quantity = g.Sum(p => p.Quantity) })
            .ToDictionaryAsync(x => x.OrderLineId, x => x.Quantity)
            .ConfigureAwait(false);

        var now = DateTime.UtcNow;
        var pickedComplete = new List<Order>();

        foreach (var order in orders)
        {
            var itemLines = order.OrderLines.OfType<ItemOrderLine>().ToList();
            foreach (var line in itemLines)
            {
                // A line with no picks gets 0. With quantity 10, 0 picked is NotPicked, 4 is
                // PartiallyPicked, and 10 or 12 is Picked.
                var picked = pickedByLine.GetValueOrDefault(line.Id);
                line.PickStatus = picked == 0 ? PickStatus.NotPicked
                    : picked >= line.Quantity ? PickStatus.Picked
                    : PickStatus.PartiallyPicked;
                // The start time is set once and cleared if picks drop to zero. The completion
                // time is kept while Picked and cleared otherwise.
                line.PickingStartedDateTime = picked == 0 ? null : line.PickingStartedDateTime ?? now;
                line.PickingCompletedDateTime = line.PickStatus == PickStatus.Picked ? line.PickingCompletedDateTime ?? now : null;
            }

            var anyPicked = itemLines.Any(l => l.PickStatus != PickStatus.NotPicked);
            // An order with no item lines is never all-picked.
            var allPicked = itemLines.Count > 0 && itemLines.All(l => l.PickStatus == PickStatus.Picked);

            // A Complete order keeps its status, though its line and picking stamps are still
            // updated.
            if (order.Status != OrderStatus.Complete)
            {
                // OnHold needs at least one ticket, all on hold. It is tested first, so an
                // all-held order with picks still reads OnHold.
                if (order.PickTickets.Count > 0 && order.PickTickets.All(pt => pt.Status == PickTicketStatus.OnHold))
                {
                    order.Status = OrderStatus.OnHold;
                }
                else if (anyPicked || order.PickTickets.Any(pt => pt.Status is PickTicketStatus.InProgress or PickTicketStatus.Complete))
                {
                    order.Status = OrderStatus.InProgress;
                    // InProgressUtc is set the first time only and kept afterwards.
                    order.InProgressUtc ??= now;
                }
                else
                {
                    order.Status = OrderStatus.Available;
                }
            }

            // The event fires only on the change to all-picked. Recalculating an already stamped
            // order sends nothing. Losing all-picked clears the stamp, so a later completion
            // publishes again.
            if (allPicked && order.PickingCompletedUtc is null)
            {
                order.PickingCompletedUtc = now;
                pickedComplete.Add(order);
            }
            else if (!allPicked)
            {
                order.PickingCompletedUtc = null;
            }
        }

        // One save covers every order before any event is published, so handlers see the stored
        // state.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        foreach (var order in pickedComplete)
        {
            // Only work orders and sales orders publish; other order types get the stamp but no
            // event.
            if (order is WorkOrder)
            {
                await _publisher.Publish(new WorkOrderPickedCompleteEvent(order.Id)).ConfigureAwait(false);
            }
            else if (order is SalesOrder)
            {
                await _publisher.Publish(new SalesOrderPickedCompleteEvent(order.Id)).ConfigureAwait(false);
            }
        }

        return Result.Success;
    }

    #endregion

    /// <summary>
    /// Adds (without saving) a history entry for an order or one of its pick tickets.
    /// </summary>
    protected void AddHistoryLog(string? orderNumber, HistoryLogRecordType type, string? user, Order? order)
    {
        // Added without saving; the caller's save stores it. The custom fields are null when no
        // order is given.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type = type,
            OrderNumber = orderNumber,
            RecordDateTime = DateTime.UtcNow,
            DateTime1 = DateTime.UtcNow,
            CustomField1 = order?.CustomField1,
            CustomField2 = order?.CustomField2,
            CustomField3 = order?.CustomField3,
            CustomField4 = order?.CustomField4,
            CustomField5 = order?.CustomField5?.ToString(),
            User = user,
        });
    }
}
