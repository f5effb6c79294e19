/*
 * Shared helpers for services that group pick tickets into consolidations, all reading through the
 * ManagerContext held in _db. Derived services can get the next consolidation number for an order,
 * format it as a display string, resolve a facility given by name or id, and map pick ticket
 * numbers to ids. Lookups run untracked and report missing rows as NotFound errors through ErrorOr
 * instead of throwing. NameOrIdData carries either a name or an id, and IsNamedData chooses which
 * lookup runs.
 */
using System.Diagnostics.CodeAnalysis;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;

public abstract class PickTicketConsolidationServiceBase
{
    protected const int _chunkSize = 2000;

    protected readonly ManagerContext _db;
    protected readonly IPublisher _publisher;

    protected PickTicketConsolidationServiceBase(ManagerContext db, IPublisher publisher)
    {
        _db = db;
        _publisher = publisher;
    }

    /// <summary>
    /// Numbers count up per order from the current maximum: existing 1 and 3 give 4, and an order
    /// with none gives 1.
    /// </summary>
    protected async Task<int> GetNextConsolidationNumberForOrderAsync(Guid orderId, CancellationToken cancellationToken)
    {
        // Projecting to int? makes MaxAsync return null on an empty set rather than throw, which
        // the ?? 0 below relies on.
        int? max = await _db.PickTicketConsolidations
            .Where(c => c.OrderId == orderId)
            .Select(c => (int?)c.ConsolidationNumber)
            .MaxAsync(cancellationToken)
            .ConfigureAwait(false);

        return (max ?? 0) + 1;
    }

    /// <summary>
    /// For example, order "SO100" and number 2 give "SO100-PTC-2".
    /// </summary>
    protected static string FormatConsolidationNumber(string orderNumber, int consolidationNumber) =>
        $"{orderNumber}-PTC-{consolidationNumber}";

    protected async Task<ErrorOr<Facility>> ResolveFacilityAsync(NameOrIdData<Guid> data,
        CancellationToken cancellationToken)
    {
        // A blank name or an absent id is not an error: the method returns a success holding null,
        // so callers must check the value.
        if (data.IsNamedData)
        {
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                return (Facility)null!;
            }

            Facility? facility = await _db.Facilities.AsNoTracking()
                .FirstOrDefaultAsync(f => f.Name == data.Name, cancellationToken)
                .ConfigureAwait(false);

            return facility == null
                ? Error.NotFound("Facility.NotFound", $"Could not find facility '{data.Name}'.")
                : facility;
        }

        if (data.Id is not { } id)
        {
            return (Facility)null!;
        }

        Facility? byId = await _db.Facilities.AsNoTracking()
            .FirstOrDefaultAsync(f => f.Id == id, cancellationToken)
            .ConfigureAwait(false);

        return byId == null
            ? Error.NotFound("Facility.NotFound", $"Could not find facility with id '{id}'.")
            : byId;
    }

    protected async Task<ErrorOr<IReadOnlyList<Guid>>> ResolvePickTicketIdsByNumberAsync(
        IReadOnlyList<string> pickTicketNumbers, CancellationToken cancellationToken)
    {
        // Blank entries are dropped, and numbers that differ only by case count once before the
        // query.
        List<string> distinctNumbers = pickTicketNumbers
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (distinctNumbers.Count == 0)
        {
            return Array.Empty<Guid>();
        }

        var found = await _db.PickTickets.AsNoTracking()
            .Where(pt => distinctNumbers.Contains(pt.PickTicketNumber))
            .Select(pt => new { pt.Id, pt.PickTicketNumber })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // When the row count differs from the requested count, the requested numbers with no
        // matching row, compared ignoring case, are named in a single error.
        if (found.Count != distinctNumbers.Count)
        {
            var foundSet = found.Select(f => f.PickTicketNumber).ToHashSet(StringComparer.OrdinalIgnoreCase);
            string[] missing = distinctNumbers.Where(n => !foundSet.Contains(n)).ToArray();
            return Error.NotFound("PickTicket.NotFound",
                "Could not find pick ticket(s): " + string.Join(", ", missing) + ".");
        }

        return found.Select(f => f.Id).ToList();
    }

    protected class NameOrIdData<TId>
        where TId : struct
    {
        private NameOrIdData()
        {
        }

        public NameOrIdData(string name)
        {
            Id = null;
            Name = name;
            IsNamedData = true;
        }

        public NameOrIdData(TId? id)
        {
            Id = id;
            Name = null;
            IsNamedData = false;
        }

        /// <summary>
        /// These attributes let the compiler treat Name as non-null when IsNamedData is true and Id
        /// as non-null when it is false.
        /// </summary>
        [MemberNotNullWhen(returnValue: true, nameof(Name))]
        [MemberNotNullWhen(returnValue: false, nameof(Id))]
        public bool IsNamedData { get; }

        public TId? Id { get; }

        public string? Name { get; }
    }
}
