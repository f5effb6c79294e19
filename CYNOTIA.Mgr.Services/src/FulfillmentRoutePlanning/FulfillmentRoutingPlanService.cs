/*
 * Turns a fulfillable order's routing setup into stored rows. CreatePlanAsync loads the order with
 * its routing process, lets the resolved strategy rank facilities and saves an active plan with
 * one pending entry. CreateRemainingQuantityPickTicketAsync then creates one pick ticket for
 * quantities not yet on any ticket. It binds that ticket to the facility of the plan's first open
 * entry, so running it before a plan exists leaves the ticket without a facility and lets
 * inventory anywhere count. Both methods share the one context, and each turns a DbUpdateException
 * into a logged Failure error.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillmentRoutePlanning.Models;
using CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies;
using CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutePlanning;

/// <summary>
/// Builds the routing plan of a fulfillable order from its order process's routing process: the
/// routing process's strategy ranks the facilities and the plan gets one direct-fulfillment entry
/// at the first of them. Only the single-facility mode is planned; the other modes return
/// UnsupportedRoutingMode.
/// </summary>
public class FulfillmentRoutingPlanService : IFulfillmentRoutingPlanService
{
    /// <summary>
    /// The same context loads the orders and saves the new plan or ticket.
    /// </summary>
    private readonly ManagerContext managerContext;
    private readonly IFacilitySelectionStrategyResolver strategyResolver;
    private readonly ILogger<FulfillmentRoutingPlanService> logger;

    public FulfillmentRoutingPlanService(ManagerContext db, IFacilitySelectionStrategyResolver strategyResolver,
        ILogger<FulfillmentRoutingPlanService> logger)
    {
        managerContext = db;
        this.strategyResolver = strategyResolver;
        this.logger = logger;
    }

    public async Task<ErrorOr<Guid>> CreatePlanAsync(Guid fulfillableOrderId, string createdBy, CancellationToken cancellationToken = default)
    {
        // Argument checks run before any query, and createdBy is checked first when both inputs
        // are bad.
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return FulfillmentRoutingPlanErrors.CreatedByRequired;
        }

        if (fulfillableOrderId == Guid.Empty)
        {
            return FulfillmentRoutingPlanErrors.OrderIdRequired;
        }

        // Everything the strategy reads is loaded here, so ranking works in memory. AsSplitQuery
        // runs separate SQL queries for the two collection includes instead of one joined result.
        var order = await managerContext.Set<FulfillableOrder>()
            .Include(o => o.OrderLines)
            .Include(o => o.FulfillmentRoutingPlan)
            .Include(o => o.OrderProcess)
                .ThenInclude(p => p.RoutingProcess)
                    .ThenInclude(r => r.FacilitySelectionStrategy)
            .Include(o => o.OrderProcess)
                .ThenInclude(p => p.RoutingProcess)
                    .ThenInclude(r => r.FacilityPriorities)
                        .ThenInclude(fp => fp.Facility)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == fulfillableOrderId, cancellationToken)
            .ConfigureAwait(false);

        if (order is null)
        {
            return FulfillmentRoutingPlanErrors.OrderNotFound;
        }

        // An order gets one plan only; a second call returns PlanAlreadyExists and changes
        // nothing.
        if (order.FulfillmentRoutingPlan is not null)
        {
            return FulfillmentRoutingPlanErrors.PlanAlreadyExists;
        }

        if (order.OrderProcess is null)
        {
            return FulfillmentRoutingPlanErrors.OrderProcessMissing;
        }

        var routingProcess = order.OrderProcess.RoutingProcess;
        if (routingProcess is null)
        {
            return FulfillmentRoutingPlanErrors.RoutingProcessMissing;
        }

        // The checks run in a fixed order, so an order with no lines and an unsupported mode
        // reports OrderHasNoLines.
        if (order.OrderLines.Count == 0)
        {
            return FulfillmentRoutingPlanErrors.OrderHasNoLines;
        }

        if (routingProcess.RoutingMode != FulfillmentRoutingMode.SingleFacility)
        {
            return FulfillmentRoutingPlanErrors.UnsupportedRoutingMode(routingProcess.RoutingMode);
        }

        // The type key stored on the routing process's strategy picks the implementation, and a
        // resolver error is passed back unchanged.
        var strategy = strategyResolver.Resolve(routingProcess.FacilitySelectionStrategy.TypeKey);
        if (strategy.IsError)
        {
            return strategy.Errors;
        }

        var selection = await strategy.Value
            .SelectAsync(new FacilitySelectionContext(order, routingProcess), cancellationToken)
            .ConfigureAwait(false);
        if (selection.IsError)
        {
            return selection.Errors;
        }

        // Hubs take no direct fulfillment entry.
        var facility = selection.Value.FirstOrDefault(s => s.Role != FacilityRoleInFulfillmentRoutingProcess.Hub);
        // FirstOrDefault keeps the strategy's ranking: for [hub A, store B, store C], B gets the
        // entry. An empty list, or one with only hubs, gives NoEligibleFacilities.
        if (facility is null)
        {
            return FulfillmentRoutingPlanErrors.NoEligibleFacilities;
        }

        // The plan is finished and active at the moment it is created, so all four times share one
        // value.
        var now = DateTime.UtcNow;
        var plan = new FulfillmentRoutingPlan
        {
            OrderId = order.Id,
            Status = FulfillmentRoutingPlanStatus.Active,
            RoutingMode = routingProcess.RoutingMode,
            PlanningCompletedUtc = now,
            ActivatedUtc = now,
            FulfillmentRoutingProcessId = routingProcess.Id,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now
        };
        // The entry goes into the plan's collection, so saving the plan also inserts the entry
        // linked to it.
        plan.Entries.Add(new FulfillmentRoutingPlanEntry
        {
            Role = FulfillmentRoutingPlanEntryRole.DirectFulfillment,
            Status = FulfillmentRoutingPlanEntryStatus.Pending,
            Sequence = 1,
            FacilityId = facility.FacilityId,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now
        });

        managerContext.FulfillmentRoutingPlans.Add(plan);

        // Only DbUpdateException is caught; any other exception leaves the method.
        try
        {
            await managerContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error creating routing plan for order {OrderId}", fulfillableOrderId);
            return Error.Failure(
                code: "FulfillmentRoutingPlan.SaveFailed",
                description: "An error occurred while creating the fulfillment routing plan.");
        }

        return plan.Id;
    }

    /// <summary>
    /// The remaining quantity of a line is its quantity less what its pick ticket lines already
    /// hold. The ticket goes to the plan's first active entry facility when there is a plan, and
    /// a line can source inventory when that facility (or any, without a plan) holds a positive
    /// quantity of its item (AllocatedQuantity is not mapped, so it is not queried).
    /// </summary>
    public async Task<ErrorOr<Guid?>> CreateRemainingQuantityPickTicketAsync(Guid fulfillableOrderId, string createdBy, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return FulfillmentRoutingPlanErrors.CreatedByRequired;
        }

        if (fulfillableOrderId == Guid.Empty)
        {
            return FulfillmentRoutingPlanErrors.OrderIdRequired;
        }

        var order = await managerContext.Set<FulfillableOrder>()
            .Include(o => o.OrderLines)
            .Include(o => o.PickTickets)
            .Include(o => o.OrderProcess)
            .Include(o => o.FulfillmentRoutingPlan)
                .ThenInclude(p => p.Entries)
            .AsSplitQuery()
            .FirstOrDefaultAsync(o => o.Id == fulfillableOrderId, cancellationToken)
            .ConfigureAwait(false);

        if (order is null)
        {
            return FulfillmentRoutingPlanErrors.OrderNotFound;
        }

        // With entries at sequence 1 Complete, 2 Pending and 3 InProgress, entry 2 is chosen. With
        // no plan, entry and facilityId stay null.
        var entry = order.FulfillmentRoutingPlan?.Entries
            .Where(e => e.Status is FulfillmentRoutingPlanEntryStatus.Pending or FulfillmentRoutingPlanEntryStatus.InProgress)
            .OrderBy(e => e.Sequence)
            .FirstOrDefault();
        Guid? facilityId = entry?.FacilityId;

        var lineIds = order.OrderLines.OfType<ItemOrderLine>().Select(l => l.Id).ToList();
        // The database sums ticketed quantities per order line, and the sums are keyed by line id
        // for the lookup below.
        var ticketed = await managerContext.PickTicketLines
            .Where(ptl => lineIds.Contains(ptl.OrderLineId))
            .GroupBy(ptl => ptl.OrderLineId)
            .Select(g => new { OrderLineId = g.Key, Quantity = g.Sum(x => x.Quantity) })
            .ToDictionaryAsync(x => x.OrderLineId, x => x.Quantity, cancellationToken)
            .ConfigureAwait(false);

        // A line of 10 with ticket lines of 4 and 3 leaves 3. A line with no ticket lines keeps
        // its full quantity through GetValueOrDefault's 0. Lines with no item, or with 0 or less
        // remaining, drop out.
        var remaining = order.OrderLines.OfType<ItemOrderLine>()
            .Where(l => l.ItemMasterId is not null)
            .Select(l => (Line: l, Quantity: l.Quantity - ticketed.GetValueOrDefault(l.Id)))
            .Where(x => x.Quantity > 0)
            .OrderBy(x => x.Line.LineNumber)
            .ToList();

        if (remaining.Count == 0)
        {
            // Nothing left to pick is a success with a null id, not an error.
            return (Guid?)null;
        }

        // Every remaining line must be sourceable. The first line that is not returns null before
        // any ticket is built, so a ticket never covers only part of the lines.
        foreach (var (line, _) in remaining)
        {
            var itemId = line.ItemMasterId!.Value;
            var canSource = await managerContext.Inventories
                .AnyAsync(i => i.ItemMasterId == itemId
                    && i.Quantity > 0
                    && (facilityId == null || (i.Location != null && i.Location.FacilityId == facilityId)), cancellationToken)
                .ConfigureAwait(false);
            if (!canSource)
            {
                return (Guid?)null;
            }
        }

        // With tickets numbered 1 and 3, the new one is 4; with none it is 1. For order "SO100"
        // the ticket number text becomes "SO100-PT-4".
        var ticketNumber = (order.PickTickets.Count > 0 ? order.PickTickets.Max(x => x.TicketNumber) : 0) + 1;
        var now = DateTime.UtcNow;
        // The ticket takes the order's sequence, notes and process ids, and links to the chosen
        // plan entry when there is one.
        var pickTicket = new PickTicket
        {
            TicketNumber = ticketNumber,
            PickTicketNumber = $"{order.OrderNumber}-PT-{ticketNumber}",
            Status = PickTicketStatus.Available,
            Sequence = order.Sequence,
            Notes = order.Notes,
            OrderId = order.Id,
            PickingProcessId = order.OrderProcess?.PickingProcessId,
            AllocationProcessId = order.OrderProcess?.AllocationProcessId,
            FacilityId = facilityId,
            FulfillmentRoutingPlanEntryId = entry?.Id,
            UpdatedBy = createdBy,
            CreatedDateTime = now,
            UpdatedDateTime = now
        };

        // Line numbers restart at 1 in order-line order, and each line carries only the remaining
        // quantity, not the order line's full quantity.
        var lineNumber = 1;
        foreach (var (line, quantity) in remaining)
        {
            pickTicket.PickTicketLines.Add(new PickTicketLine
            {
                LineNumber = lineNumber++,
                Quantity = quantity,
                PickStatus = line.PickStatus,
                ItemMasterId = line.ItemMasterId!.Value,
                OrderLineId = line.Id,
                LotId = line.LotId,
                SerialId = line.SerialId,
                UpdatedBy = createdBy,
                CreatedDateTime = now,
                UpdatedDateTime = now
            });
        }

        // Adding the ticket also adds its lines, since they hang off its collection.
        managerContext.PickTickets.Add(pickTicket);

        try
        {
            await managerContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateException ex)
        {
            logger.LogError(ex, "Database error creating remaining quantity pick ticket for order {OrderId}", fulfillableOrderId);
            return Error.Failure(
                code: "FulfillmentRoutingPlan.SaveFailed",
                description: "An error occurred while creating the pick ticket for the remaining quantity.");
        }

        return (Guid?)pickTicket.Id;
    }
}
