using System.Linq;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;
using CYNOTIA.Mgr.Services.Reporting.Models;
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// facts for the single-pick (tablet) tracker read straight off the pick-ticket rows.
/// </summary>
public class SinglePickTrackerSource : IPickPackTrackerSource
{
    /// <summary>
    /// every ticket state the picker still has to finish from (pending or in progress).
    /// </summary>
    private static readonly PickTicketStatus[] _openStatuses =
    [
        PickTicketStatus.Available,
        PickTicketStatus.InProgress
    ];

    /// <summary>
    /// the open states plus on-hold, for callers that also want held work counted in
    /// the open totals.
    /// </summary>
    private static readonly PickTicketStatus[] _openStatusesWithHeld =
    [
        PickTicketStatus.Available,
        PickTicketStatus.InProgress,
        PickTicketStatus.OnHold
    ];

    /// <summary>
    /// context the tickets, lines, facilities and zones are read through.
    /// </summary>
    private readonly ManagerContext _db;

    /// <summary>
    /// the single-pick source reads from the manager context it needs for tickets,
    /// lines, facilities and zones.
    /// </summary>
    public SinglePickTrackerSource(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// the single-pick mode this source serves.
    /// </summary>
    public PickPackTrackerMode Mode => PickPackTrackerMode.SinglePick;

    /// <summary>
    /// the world this source reads from: tablet stations, not the RF terminals.
    /// </summary>
    public TabletAppType World => TabletAppType.CynotiaFulfillment;

    /// <summary>
    /// gathers the single-pick facts for the tracker: open tickets scoped to the
    /// selected warehouses and zones, with the done work and units joined from the
    /// lines, the still-open backlog, and the recently finished volume.
    /// </summary>
    public async Task<ErrorOr<TrackerFactSet>> LoadAsync(
        ReportPickPackTrackerFormData data,
        DateTime nowUtc,
        CancellationToken cancellationToken = default)
    {
        // A null selection is treated as empty, and empty means no warehouse filter at all, not
        // "match nothing".
        var facilityIds = data.FacilityIds ?? [];
        var zoneIds = data.ZoneIds ?? [];
        // Same rule for zones: an empty list means every zone, so the zone filter below is
        // skipped.
        var hasZoneScope = zoneIds.Count > 0;
        // On-hold tickets join the working set only on request. The backlog queue below always
        // includes them.
        var statuses = data.IncludeHeld ? _openStatusesWithHeld : _openStatuses;

        // one row per pick line of a matching ticket. a ticket is the unit of work a
        // picker owns and carries the status, the start and the routing warehouse; the
        // line is the unit quantity is measured in, with the location and the zone the
        // line picks from, and the short count written when the line cannot be filled.
        var lineQuery = from ticket in _db.PickTickets.AsNoTracking()
                        join line in _db.PickTicketLines.AsNoTracking()
                            on ticket.Id equals line.PickTicketId
                        where statuses.Contains(ticket.Status)
                            && (facilityIds.Count == 0 || ticket.FacilityId != null && facilityIds.Contains(ticket.FacilityId.Value))
                        select new PickLineFact
                        {
                            // Each row repeats the ticket and order fields on every line of the
                            // ticket. Later groupings can then work from lines alone.
                            PickTicketId = ticket.Id,
                            TicketStatus = ticket.Status,
                            StartedUtc = ticket.InProgressUtc,
                            OrderId = ticket.OrderId,
                            OrderNumber = ticket.Order.OrderNumber ?? "",
                            OrderType = ticket.Order.Type,
                            ShipByUtc = ((FulfillableOrder)ticket.Order).ShipByUtc,
                            Customer = ticket.Order.Client.ClientName,
                            Facility = ticket.Facility!.Name,
                            OrderLineId = line.OrderLineId,
                            PickLocationId = line.PickLocationId,
                            LocationName = line.PickLocation!.Name,
                            ZoneId = line.PickLocation.ZoneId,
                            ZoneName = line.PickLocation.Zone!.Name,
                            Quantity = line.Quantity,
                            PickStatus = line.PickStatus,
                            ShortedQuantity = line.ShortsPerformed.Sum(s => s.ShortedQuantity),
                            PickedQuantity = line.Picks.Sum(p => p.Quantity),
                            LastPickUtc = line.Picks.Max(p => (DateTime?)p.CreatedDateTime),
                            DeviceName = line.Device!.Name,
                            PickerNames = line.Picks.Where(p => p.User != null).Select(p => p.User!.UserName).ToList(),
                        };

        // The query runs once here. Every grouping after this works on the loaded list, so the
        // work rows and the zone figures come from the same set of lines.
        var lines = await lineQuery.ToListAsync(cancellationToken).ConfigureAwait(false);

        // when zones are selected keep only the lines whose pick location sits in one
        // of the selected zones.
        if (hasZoneScope)
        {
            // The zone filter runs in memory after the query, so every line of a matching ticket
            // is loaded first. A line whose location has no zone never survives a zone scope, and
            // a ticket drops out entirely once none of its lines sit in a selected zone.
            lines = lines
                .Where(l => l.ZoneId.HasValue && zoneIds.Contains(l.ZoneId.Value))
                .ToList();
        }

        // The backlog ignores the zone scope and the on-hold switch. It is always counted over the
        // warehouse selection, so the queued tile stays the same when zones change.
        var backlogRows = await LoadBacklogsAsync(facilityIds, nowUtc, cancellationToken).ConfigureAwait(false);

        // With no lines in scope, only the labels and the backlog counts go back. Work and
        // throughput keep their empty defaults, and the backlog tiles still show queued work.
        if (lines.Count == 0)
        {
            return new TrackerFactSet
            {
                HasScopeSplit = true,
                ScopeNoun = "order",
                RowNoun = "picker",
                BreakdownNoun = "zone",
                DoneVerb = "picked",
                Backlogs = backlogRows,
            };
        }

        // work rows group the lines by the picker assigned to each ticket, with the done
        // work and units summed off the matching lines.
        var work = lines
            .SelectMany(l => l.PickerNames.Distinct(StringComparer.OrdinalIgnoreCase).Select(name => new { Picker = name, Line = l }))
            .GroupBy(x => x.Picker, StringComparer.OrdinalIgnoreCase)
            .Select(group =>
            {
                // The same line can show up under several pickers, because a ticket can list more
                // than one name. Each picker's totals then include that line in full.
                var items = group.Select(x => x.Line).ToList();
                // Tickets are counted once per picker, however many lines that picker holds on
                // them.
                var orders = items.Select(l => l.PickTicketId).Distinct().Count();
                // A ticket counts as done for this picker only when every one of its lines the
                // picker holds is packed, short-picked or canceled. For example, a ticket with
                // three lines, two packed and one pending, adds 1 to the order total and 0 to the
                // done count.
                var ordersDone = items.Select(l => l.PickTicketId).Distinct().Count(ticketId =>
                {
                    var ticketLines = items.Where(l => l.PickTicketId == ticketId).ToList();
                    // The count check keeps All from passing on an empty set. The tickets come
                    // from this picker's own lines, though, so each one has at least one line.
                    return ticketLines.Count > 0 && ticketLines.All(l => IsDone(l.PickStatus));
                });

                // Units required adds the short count back onto the line quantity. For example, a
                // line for 10 with 2 shorted gives 12 required, and with 8 picked gives 8 done.
                return new TrackerWorkFact
                {
                    Key = group.Key,
                    Number = group.Key,
                    UnitsRequired = items.Sum(l => l.Quantity + l.ShortedQuantity),
                    UnitsDone = items.Sum(l => l.PickedQuantity),
                    UnitsShorted = items.Sum(l => l.ShortedQuantity),
                    LinesTotal = CountOrderLines(items),
                    LinesDone = CountCompletedOrderLines(items),
                    OrdersTotal = orders,
                    OrdersDone = ordersDone,
                    LastActivityUtc = items.Max(l => l.LastPickUtc),
                    Scope = string.Join(", ", items.Select(l => l.OrderNumber).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct().Order()),
                    Customer = string.Join(", ", items.Select(l => l.Customer).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().Order()),
                    ZoneBreakdown = ZoneBreakdown(items),
                };
            })
            .ToList();

        // the tile and chart math breaks the same work down by pick zone over the same
        // lines, so the two views always reconcile.
        List<TrackerBreakdownFact> ZoneBreakdown(IEnumerable<PickLineFact> scope) => scope
            .GroupBy(l => TrackerFactRules.ZoneLabel(l.PickLocationId, l.LocationName, l.ZoneName), StringComparer.OrdinalIgnoreCase)
            .Select(zone => new TrackerBreakdownFact
            {
                Key = zone.Key,
                Label = zone.Key,
                UnitsRequired = zone.Sum(l => l.Quantity + l.ShortedQuantity),
                UnitsDone = zone.Sum(l => l.PickedQuantity),
                UnitsShorted = zone.Sum(l => l.ShortedQuantity),
                LinesTotal = CountOrderLines(zone),
                LinesDone = CountCompletedOrderLines(zone),
                OrdersTotal = 1,
                OrdersDone = zone.All(l => IsDone(l.PickStatus)) ? 1 : 0,
                LastActivityUtc = zone.Max(l => l.LastPickUtc),
                Users = DistinctNames(zone.SelectMany(l => l.PickerNames)),
                Devices = DistinctNames(zone.Select(l => l.DeviceName)),
            })
            .ToList();

        // throughput buckets count the units finished during the labor window, keyed
        // to the same zone groups so the chart and the tile math share the breakdown.
        var finishedSince = nowUtc.AddHours(-data.LaborWindowHours);

        // Only lines whose last activity falls on or after the window start are kept. For example,
        // with nowUtc at 14:00 and an 8-hour window, a line finished at 06:00 counts and one
        // finished at 05:59 does not. Lines with no activity time never count.
        var throughput = lines
            .Where(l => l.LastPickUtc is { } finished && finished >= finishedSince)
            .GroupBy(l => TrackerFactRules.ZoneLabel(l.PickLocationId, l.LocationName, l.ZoneName), StringComparer.OrdinalIgnoreCase)
            .SelectMany(zone => zone
                .GroupBy(l => new DateTime(l.LastPickUtc!.Value.Ticks - l.LastPickUtc.Value.Ticks % TimeSpan.TicksPerHour, DateTimeKind.Utc))
                .Select(hour => new TrackerThroughputFact
                {
                    Stage = zone.Key,
                    HourUtc = hour.Key,
                    Units = hour.Sum(l => l.PickedQuantity),
                }))
            .ToList();

        // These are the same labels as the empty result above, so the page wording does not change
        // with the data.
        return new TrackerFactSet
        {
            HasScopeSplit = true,
            ScopeNoun = "order",
            RowNoun = "picker",
            BreakdownNoun = "zone",
            DoneVerb = "picked",
            Work = work,
            Throughput = throughput,
            Backlogs = backlogRows,
        };
    }

    /// <summary>
    /// open-work and past ship-by backlog counts for the selected warehouses.
    /// </summary>
    private async Task<List<TrackerBacklogFact>> LoadBacklogsAsync(
        List<Guid> facilityIds,
        DateTime nowUtc,
        CancellationToken cancellationToken)
    {
        // open work queue: pending, in progress, and on-hold tickets.
        var queue = _db.PickTickets.AsNoTracking()
            .Where(ticket => _openStatusesWithHeld.Contains(ticket.Status));

        if (facilityIds.Count != 0)
        {
            // This follows the same rule as the main query: no warehouse selection means every
            // warehouse.
            queue = queue.Where(ticket => ticket.FacilityId != null && facilityIds.Contains(ticket.FacilityId.Value));
        }

        // The open count is taken from the same filtered query as the ship-by list, so the two
        // tiles share one warehouse scope.
        var open = await queue.CountAsync(cancellationToken).ConfigureAwait(false);

        // Only outbound and transfer tickets that have a requested ship date are read. The past
        // check runs in memory against the same nowUtc used for the labor window.
        var shipBy = await queue
            .Where(ticket => (ticket.Order.Type == OrderType.SalesOrder || ticket.Order.Type == OrderType.TransferOrder)
                && ((FulfillableOrder)ticket.Order).ShipByUtc != null)
            .Select(ticket => ((FulfillableOrder)ticket.Order).ShipByUtc)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // The order here fixes the order of the tiles: queued first, then past ship-by.
        return
        [
            new TrackerBacklogFact { Key = "queued", Label = "Queued", Count = open },
            new TrackerBacklogFact
            {
                Key = "shipPast",
                Label = "Ship-by past",
                Count = shipBy.Count(shipDay => shipDay is { } day && day < nowUtc),
                NoteFormat = "{0} past ship-by",
                IsWarning = true
            },
        ];
    }

    /// <summary>
    /// number of distinct order lines among the given pick lines.
    /// </summary>
    private static int CountOrderLines(IEnumerable<PickLineFact> lines)
    {
        // Pick lines that share an order line count once.
        return lines.Select(l => l.OrderLineId).Distinct().Count();
    }

    /// <summary>
    /// Counts the distinct order lines whose pick lines have all stopped being worked. On an empty
    /// input the result is zero.
    /// </summary>
    private static int CountCompletedOrderLines(IEnumerable<PickLineFact> lines)
    {
        // An order line can be split across several pick lines. It counts as complete only when
        // every one of those pick lines is done. For example, an order line picked from two
        // locations, one packed and one pending, is not counted.
        return lines
            .GroupBy(l => l.OrderLineId)
            .Count(group => group.All(l => IsDone(l.PickStatus)));
    }

    /// <summary>
    /// deduplicated, sorted list of non-blank names for display.
    /// </summary>
    private static List<string> DistinctNames(IEnumerable<string?> names)
    {
        // Blank names are dropped. Names that differ only in letter case collapse to one, and the
        // first one seen is the one kept.
        return names
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// whether a line stopped being worked as packed, short or canceled.
    /// </summary>
    private static bool IsDone(PickStatus status)
    {
        // Short-picked and canceled lines count as finished work, so a ticket can be done while
        // units remain unpicked.
        return status is PickStatus.Picked or PickStatus.PickedWithShortPicks or PickStatus.Skipped;
    }

    /// <summary>
    /// view model for a pick ticket line joined through order and pick ticket.
    /// </summary>
    private sealed class PickLineFact
    {
        /// <summary>
        /// identifier of the pick ticket this line belongs to.
        /// </summary>
        public Guid PickTicketId { get; set; }

        /// <summary>
        /// status of the pick ticket that owns this line.
        /// </summary>
        public PickTicketStatus TicketStatus { get; set; }

        /// <summary>
        /// when pick work on the ticket started.
        /// </summary>
        public DateTime? StartedUtc { get; set; }

        /// <summary>
        /// identifier of the outbound or transfer order this line ships on.
        /// </summary>
        public Guid OrderId { get; set; }

        /// <summary>
        /// human-readable order number from the header.
        /// </summary>
        public string OrderNumber { get; set; } = string.Empty;

        /// <summary>
        /// fulfillment type of the owning order (outbound, transfer, and so on).
        /// </summary>
        public OrderType OrderType { get; set; }

        /// <summary>
        /// requested ship-by date used for the past-cutoff backlog bucket.
        /// </summary>
        public DateTime? ShipByUtc { get; set; }

        /// <summary>
        /// ship-to or customer name for the order, when captured.
        /// </summary>
        public string? Customer { get; set; }

        /// <summary>
        /// code of the facility that processes the order, for the rolled-up facility label.
        /// </summary>
        public string? Facility { get; set; }

        /// <summary>
        /// identifier of the order line row on the order (unique per line, not per item).
        /// </summary>
        public Guid OrderLineId { get; set; }

        /// <summary>
        /// identifier of the pick location the line is assigned to.
        /// </summary>
        public int? PickLocationId { get; set; }

        /// <summary>
        /// human-readable name of that pick location.
        /// </summary>
        public string? LocationName { get; set; }

        /// <summary>
        /// identifier of the zone that location belongs to.
        /// </summary>
        public int? ZoneId { get; set; }

        /// <summary>
        /// name of that zone when a location is assigned one.
        /// </summary>
        public string? ZoneName { get; set; }

        /// <summary>
        /// units called for on the line.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// current lifecycle status of the line.
        /// </summary>
        public PickStatus PickStatus { get; set; }

        /// <summary>
        /// units recorded as short when stock was missing at pick time.
        /// </summary>
        public int ShortedQuantity { get; set; }

        /// <summary>
        /// units actually picked and confirmed on the line.
        /// </summary>
        public int PickedQuantity { get; set; }

        /// <summary>
        /// last moment this line shows activity.
        /// </summary>
        public DateTime? LastPickUtc { get; set; }

        /// <summary>
        /// device label the line was worked on, when known.
        /// </summary>
        public string? DeviceName { get; set; }

        /// <summary>
        /// pickers who worked the ticket. a ticket can change more than one pair of
        /// hands over its life, so this is a list.
        /// </summary>
        public List<string> PickerNames { get; set; } = [];
    }
}
