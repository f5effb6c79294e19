using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Update;

/// <summary>
/// Written: the members FulfillableConsolidationUpdateService.cs calls and nobody wrote, joined to the
/// base's lookups where they exist under another name.
/// </summary>
public partial class FulfillableConsolidationUpdateService
{
    /// <summary>
    /// Numbers per lookup in the ticket-number conversion.
    /// </summary>
    private const int MAX_RECORD_TAKE_COUNT = 100;

    private Task<ErrorOr<Facility>> GetFacilityAsync(string? name, CancellationToken cancellationToken) => ResolveFacilityAsync(new(name!), cancellationToken);

    private Task<ErrorOr<PackingProcess>> GetOrderPackingProcessAsync(Guid packingProcessId, CancellationToken cancellationToken) => ResolvePackingProcessAsync(new((Guid?)packingProcessId), cancellationToken);

    /// <summary>
    /// Ticket numbers of the consolidation's order only; a number not found on that order fails the batch.
    /// </summary>
    private async Task<ErrorOr<List<Guid>>> ConvertPickTicketNumbersToIdsAsync(IReadOnlyCollection<string> pickTicketNumbers, Guid orderId, CancellationToken cancellationToken)
    {
        var found = await _db.PickTickets.AsNoTracking()
            .Where(pt => pt.OrderId == orderId && pickTicketNumbers.Contains(pt.PickTicketNumber))
            .Select(pt => new { pt.Id, pt.PickTicketNumber })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        var missing = pickTicketNumbers.Except(found.Select(f => f.PickTicketNumber)).ToArray();
        if (missing.Length > 0)
            return Error.NotFound("PickTicket.NotFound", "Could not find pick ticket(s) on the order: " + string.Join(", ", missing) + ".");

        return found.Select(f => f.Id).ToList();
    }

    /// <summary>
    /// The order's pick tickets can be reordered until one of them has started picking.
    /// </summary>
    private async Task<ErrorOr<bool>> CanReorderAsync(Guid orderId, CancellationToken cancellationToken)
    {
        if (!await _db.Orders.AnyAsync(o => o.Id == orderId, cancellationToken).ConfigureAwait(false))
            return FulfillableConsolidationErrors.OrderNotFound;

        return !await _db.PickTickets
            .AnyAsync(pt => pt.OrderId == orderId && (pt.Status == PickTicketStatus.InProgress || pt.Status == PickTicketStatus.Complete), cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The requested tickets take the request's order as their sequence (1, 2, ...), the order process's
    /// picking process and, when one is given, the facility; numbers matching no ticket are skipped. Pick
    /// tickets carry no packing process, so the resolved one is not applied here.
    /// </summary>
    private async Task<ErrorOr<Success>> ReorderPickTicketsAsync(ParsedUpdateData parsedData, FulfillableOrderProcess orderProcess, Facility? facility, PackingProcess? packingProcess, string updatedBy, CancellationToken cancellationToken)
    {
        List<Guid> ids;
        if (parsedData.IsNamedData)
        {
            var numbers = parsedData.DataWithNames.PickTicketNumbers;
            var tickets = await _db.PickTickets.AsNoTracking()
                .Where(pt => numbers.Contains(pt.PickTicketNumber))
                .Select(pt => new { pt.Id, pt.PickTicketNumber })
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            ids = numbers.Select(n => tickets.FirstOrDefault(t => t.PickTicketNumber == n)?.Id ?? Guid.Empty).ToList();
        }
        else
        {
            ids = parsedData.DataWithIds.PickTicketIds.ToList();
        }

        var pickTickets = await _db.PickTickets.Where(pt => ids.Contains(pt.Id)).ToListAsync(cancellationToken).ConfigureAwait(false);
        var now = DateTime.UtcNow;
        foreach (var pt in pickTickets)
        {
            pt.Sequence = ids.IndexOf(pt.Id) + 1;
            pt.PickingProcessId = orderProcess.PickingProcessId;
            if (facility is not null)
                pt.FacilityId = facility.Id;
            pt.UpdatedBy = updatedBy;
            pt.UpdatedDateTime = now;
        }

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }
}
