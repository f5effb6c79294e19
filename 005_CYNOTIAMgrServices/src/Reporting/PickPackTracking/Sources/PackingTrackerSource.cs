using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

public class PackingTrackerSource : IPickPackTrackerSource
    {
        private readonly ManagerContext _db;

        public PackingTrackerSource(ManagerContext db) => _db = db;

        public PickPackTrackerMode Mode => PickPackTrackerMode.Packing;
        public TabletAppType World => TabletAppType.Packing;

        // Consolidation-line + pack facts for the packing pipeline, with the packages attached as children.
        public async Task<ErrorOr<TrackerFactSet>> LoadAsync(
            ReportPickPackTrackerFormData data, DateTime nowUtc, CancellationToken cancellationToken = default)
        {
            var facilityIds = data.BaseFilters?.FacilityIds;
            var zoneIds = data.BaseFilters?.ZoneIds;

            // ShipBy maps to true, Need to false, and any other preset or a missing filter to
            // null, which adds no date condition.
            bool? shipByUrgent = data.DueDateFilter?.Preset switch
            {
                DueDatePreset.ShipBy => true,
                DueDatePreset.Need => false,
                _ => null,
            };

            var q = _db.FulfillableConsolidationLines.AsNoTracking()
                .Where(l => l.FulfillableConsolidation.Status == PickTicketConsolidationStatus.Allocated
                            && l.Packs.Any())
                .Where(l => _openStatuses.Contains(l.FulfillableConsolidation.Status));

            // A facility list that is present but empty matches no lines, since Contains is false
            // for every id; null means all facilities.
            if (facilityIds != null)
                q = q.Where(l => l.FulfillableConsolidation.FacilityId != null && facilityIds.Contains(l.FulfillableConsolidation.FacilityId.Value));

            if (zoneIds != null && zoneIds.Count > 0)
            {
                // With IncludeNoZone set, lines with no assigned zone are kept alongside those in
                // the chosen zones; an empty zone list applies no zone filter.
                q = data.BaseFilters.IncludeNoZone == true
                    ? q.Where(l => l.OrderLine.AssignedZoneId != null && zoneIds.Contains(l.OrderLine.AssignedZoneId.Value)
                                   || l.OrderLine.AssignedZoneId == null)
                    : q.Where(l => l.OrderLine.AssignedZoneId != null && zoneIds.Contains(l.OrderLine.AssignedZoneId.Value));
            }

            // The window start is compared to ShipBy while the end is compared to Need, so the two
            // bounds test different dates.
            if (data.DueDateFilter?.WindowStartDateUTC is DateTime start)
                q = q.Where(l => l.FulfillableConsolidation.ShipBy >= start);
            if (data.DueDateFilter?.WindowEndDateUTC is DateTime end)
                q = q.Where(l => l.FulfillableConsolidation.Need < end);
            else if (shipByUrgent == false)
                q = q.Where(l => l.FulfillableConsolidation.Need <= nowUtc);

            var rows = await q.Select(l => new PackLineFact
                {
                    ConsolidationId = l.FulfillableConsolidationId,
                    ConsolidationStatus = l.FulfillableConsolidation.Status,
                    StartedUtc = l.FulfillableConsolidation.StartDate,
                    OrderId = l.FulfillableConsolidation.FulfillableOrder.Id,
                    OrderNumber = l.FulfillableConsolidation.FulfillableOrder.OrderNumber,
                    OrderType = l.FulfillableConsolidation.FulfillableOrder.Type,
                    ShipByUtc = l.FulfillableConsolidation.ShipBy,
                    OrderLineId = l.OrderLine.Id,
                    ZoneId = l.OrderLine.AssignedZoneId,
                    Customer = l.FulfillableConsolidation.FulfillableOrder.Client != null ? l.FulfillableConsolidation.FulfillableOrder.Client.Name : null,
                    Facility = l.FulfillableConsolidation.Facility != null ? l.FulfillableConsolidation.Facility.Name : null,
                    Quantity = l.Quantity,
                    PackStatus = l.PackStatus,
                    ShortId = l.OrderLine.Short != null ? l.OrderLine.Short.Id : null,
                    ShortedQuantity = l.OrderLine.Short != null ? l.OrderLine.Short.Quantity : 0,
                    PackedQuantity = l.Packs.Sum(p => p.PackedQuantity),
                    LastPackUtc = l.Packs.Max(p => (DateTime?)p.CreatedDateTime),
                    PackActive = l.Device != null || l.LastTaskExecutionUserId != null || l.PackStatus == PackStatus.Packing,
                    ClaimDeviceName = l.Device != null ? l.Device.Name : null,
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            var lines = rows
                .Select(r => new TrackerLineFact
                {
                    ConsolidationId = r.ConsolidationId,
                    Status = (int)r.ConsolidationStatus,
                    StartedUtc = r.StartedUtc,
                    OrderHref = TrackerFactRules.OrderUrl(r.OrderType, r.OrderId, $"editOrderFulfillmentId={r.ConsolidationId}"),
                    NumberLabel = r.OrderNumber,
                    ShipByUtc = r.ShipByUtc,
                    OrderLineKey = r.OrderLineId.ToString(),
                    ItemHref = TrackerFactRules.OrderUrl(r.OrderType, r.OrderId, $"view=items&editOrderFulfillmentId={r.ConsolidationId}&orderLineId={r.OrderLineId}"),
                    Customer = r.Customer,
                    Facility = r.Facility,
                    Quantity = r.Quantity,
                    ProgressedQuantity = r.PackedQuantity,
                    ShortedQuantity = r.ShortedQuantity,
                    ShortRef = r.ShortId?.ToString() ?? r.OrderLineId.ToString(),
                    ActivityUtc = r.LastPackUtc,
                    NameLabel = $"Item ...{(r.OrderLineId.ToString().Length >= 6 ? r.OrderLineId.ToString()[^6..] : r.OrderLineId.ToString())}",
                    PackActive = r.PackActive,
                    ClaimDeviceName = r.ClaimDeviceName,
                })
                .ToList();

            // Distinct so each consolidation's packages are loaded once, however many lines it
            // has.
            var consolidationIds = rows.Select(r => r.ConsolidationId).Distinct().ToList();
            var packagesByConsolidation = await LoadPackagesAsync(consolidationIds, cancellationToken).ConfigureAwait(false);

            var packBreakdowns = new Dictionary<Guid, List<TrackerBreakdownFact>>();
            foreach (var (cId, packages) in packagesByConsolidation)
            {
                // This sequence is evaluated lazily each time ToBreakdown reads it, against the
                // already loaded rows, and is used only when a package's own pack events name no
                // device.
                var claimDevices = rows.Where(r => r.ConsolidationId == cId)
                    .Select(r => r.ClaimDeviceName);
                packBreakdowns[cId] = packages
                    .Select(package => ToBreakdown(package, claimDevices))
                    .ToList();
            }

            // The backlog is loaded only when specific facilities are chosen; with no facility
            // filter it is an empty list.
            var backlogs = facilityIds is { Count: > 0 } ? await LoadBacklogsAsync(facilityIds, nowUtc, cancellationToken).ConfigureAwait(false) : [];

            // The empty third argument carries no entries of that kind for the packing view.
            return new TrackerFactSet(lines, packBreakdowns, [], backlogs);
        }

        // Packages for the given consolidations, with per-package units/lines and the users /
        // devices that created pack events, in one bounded pass per collection.
        private async Task<Dictionary<Guid, List<PackageFact>>> LoadPackagesAsync(
            List<Guid> consolidationIds, CancellationToken cancellationToken)
        {
            // Returns early so no query is sent with an empty id list.
            if (consolidationIds.Count == 0)
                return [];

            var packages = await _db.ShippingPackages.AsNoTracking()
                .Where(sp => consolidationIds.Contains(sp.OrderFulfillment.FulfillableConsolidationId))
                .Select(sp => new PackageFact
                {
                    ConsolidationId = sp.OrderFulfillment.FulfillableConsolidationId,
                    PackageId = sp.Id,
                    OrderId = sp.OrderFulfillment.OrderId,
                    OrderType = sp.OrderFulfillment.Order.Type,
                    OrderFulfillmentId = sp.OrderFulfillmentId,
                    PackageNumber = sp.PackageNumber,
                    Label = sp.Label,
                    TrackingNumber = sp.TrackingNumber,
                    Units = sp.ShippingPackageItems.Sum(i => (int?)i.Quantity) ?? 0,
                    Lines = sp.ShippingPackageItems.Select(i => i.FulfillableConsolidationLineId).Distinct().Count(),
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Without packages there is nothing to attach events to, so the pack query is skipped.
            if (packages.Count == 0)
                return [];

            var events = await _db.Packs.AsNoTracking()
                .Where(p => p.ShippingPackageId != default && consolidationIds.Contains(p.FulfillableConsolidationLine.ConsolidationId))
                .Select(p => new PackEventFact
                {
                    PackageId = p.ShippingPackageId!.Value,
                    UserName = p.User != null ? p.User.UserName : null,
                    DeviceName = p.Device != null ? p.Device.Name : null,
                    PackedUtc = p.CreatedDateTime,
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            var eventsByPackage = events.GroupBy(e => e.PackageId).ToDictionary(g => g.Key, g => g.ToList());

            foreach (var package in packages)
            {
                // Packages with no pack events keep their empty Users and Devices lists and a null
                // last activity.
                if (eventsByPackage.TryGetValue(package.PackageId, out var packageEvents))
                {
                    package.Users = packageEvents.Select(e => e.UserName).ToList();
                    package.Devices = packageEvents.Select(e => e.DeviceName).ToList();
                    package.LastActivityUtc = packageEvents.Max(e => (DateTime?)e.PackedUtc);
                }
            }

            return packages
                .GroupBy(p => p.ConsolidationId)
                .ToDictionary(g => g.Key, g => g.OrderBy(p => p.PackageNumber).ThenBy(p => p.Label, StringComparer.OrdinalIgnoreCase).ToList());
        }

        private static TrackerBreakdownFact ToBreakdown(PackageFact package, IEnumerable<string?> claimDevices)
        {
            var devices = DistinctNames(package.Devices);
            // Falls back to the devices claiming this consolidation's lines so a package with no
            // recorded device still shows who holds the work.
            if (devices.Count == 0)
                devices = DistinctNames(claimDevices);

            return new TrackerBreakdownFact
            {
                Key = package.PackageId.ToString(),
                Label = PackageLabel(package),
                Url = TrackerFactRules.OrderUrl(package.OrderType, package.OrderId, $"editOrderFulfillmentId={package.OrderFulfillmentId}"),
                UnitsRequired = package.Units,
                UnitsDone = package.Units,
                UnitsShorted = 0,
                LinesTotal = package.Lines,
                LinesDone = package.Lines,
                OrdersTotal = 1,
                OrdersDone = 1,
                LastActivityUtc = package.LastActivityUtc,
                Users = DistinctNames(package.Users),
                Devices = devices,
            };
        }

        private static string PackageLabel(PackageFact package)
        {
            // A blank label falls back to the package number, and a non-blank tracking number is
            // appended after a dash; for example, "Package 2 - 1Z99".
            var name = string.IsNullOrWhiteSpace(package.Label) ? $"Package {package.PackageNumber}" : package.Label.Trim();
            return string.IsNullOrWhiteSpace(package.TrackingNumber) ? name : $"{name} - {package.TrackingNumber.Trim()}";
        }

        // Fulfillable consolidations with no pack lines yet: the allocated work waiting to be packed.
        private async Task<List<TrackerBacklogFact>> LoadBacklogsAsync(
            List<Guid> facilityIds, DateTime nowUtc, CancellationToken cancellationToken)
        {
            // Only consolidations that have lines, none of which have been packed yet, count as
            // waiting.
            var query = _db.FulfillableConsolidations.AsNoTracking()
                .Where(c => c.Status == PickTicketConsolidationStatus.Allocated
                            && c.Lines.Any()
                            && !c.Lines.OfType<FulfillableConsolidationLine>().Any(l => l.Packs.Any()));
            if (facilityIds != null)
                query = query.Where(c => c.FacilityId != null && facilityIds.Contains(c.FacilityId.Value));

            var waiting = await query
                .GroupBy(c => 1)
                .Select(g => new WaitingPoolFact { Count = g.Count(), OldestUtc = g.Min(c => (DateTime?)c.CreatedDateTime) })
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            return
            [
                new TrackerBacklogFact
                {
                    // This key is the backlog's identifier, and its label describes work waiting
                    // to pack.
                    Key = "awaiting-allocation",
                    Label = "Waiting to pack",
                    Count = waiting?.Count ?? 0,
                    SecondaryCount = MinutesSince(waiting?.OldestUtc, nowUtc),
                    NoteFormat = "oldest waiting {0} min",
                    IsWarning = true,
                },
            ];
        }

        private static int ShortedUnits(IEnumerable<PackLineFact> lines) =>
            lines
                .Where(l => l.ShortId != null)
                .GroupBy(l => l.ShortId!.Value)
                .Sum(shorts => shorts.First().ShortedQuantity);

        private static int CountOrderLines(IEnumerable<PackLineFact> lines) =>
            lines.Select(l => l.OrderLineId).Distinct().Count();

        private static int CountCompletedOrderLines(IEnumerable<PackLineFact> lines) =>
            lines
                .GroupBy(l => l.OrderLineId)
                .Count(group => group.All(l => IsDone(l.PackStatus)));

        private static List<string> DistinctNames(IEnumerable<string?> names) =>
            names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n!).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        private static int MinutesSince(DateTime? utc, DateTime nowUtc) =>
            utc == null ? 0 : (int)Math.Floor((nowUtc - utc.Value).TotalMinutes is var m && m > 0 ? m : 0);

        private static bool IsDone(CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus status) =>
            status is CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus.Packed or CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus.Completed or CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus.Shorted;

    private static readonly PickTicketConsolidationStatus[] _openStatuses = [PickTicketConsolidationStatus.Allocated, PickTicketConsolidationStatus.PartiallyAllocated];

    // Per-pack-line facts the packing report slices: the state and throughput of a line's packs,
    // its short, and the claiming device.
    private sealed class PackLineFact
    {
        public Guid ConsolidationId { get; set; }
        public PickTicketConsolidationStatus ConsolidationStatus { get; set; }
        public DateTime? StartedUtc { get; set; }
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = string.Empty;
        public OrderType OrderType { get; set; }
        public DateTime? ShipByUtc { get; set; }
        public string? Customer { get; set; }
        public string? Facility { get; set; }
        public Guid OrderLineId { get; set; }
        public int? ZoneId { get; set; }
        public int Quantity { get; set; }
        public PackStatus PackStatus { get; set; }
        public Guid? ShortId { get; set; }
        public int ShortedQuantity { get; set; }
        public int PackedQuantity { get; set; }
        public DateTime? LastPackUtc { get; set; }
        public bool PackActive { get; set; }
        public string? ClaimDeviceName { get; set; }
    }

    // A packed box: the report's breakdown row. Units/lines come from its package items;
    // the users/devices that created its pack events are the history.
    private sealed class PackageFact
    {
        public Guid ConsolidationId { get; set; }
        public Guid PackageId { get; set; }
        public Guid OrderId { get; set; }
        public OrderType OrderType { get; set; }
        public Guid OrderFulfillmentId { get; set; }
        public int PackageNumber { get; set; }
        public string? Label { get; set; }
        public string? TrackingNumber { get; set; }
        public int Units { get; set; }
        public int Lines { get; set; }
        public DateTime? LastActivityUtc { get; set; }
        public List<string?> Users { get; set; } = [];
        public List<string?> Devices { get; set; } = [];
    }

    private sealed class PackEventFact
    {
        public Guid PackageId { get; set; }
        public string? UserName { get; set; }
        public string? DeviceName { get; set; }
        public DateTime PackedUtc { get; set; }
    }

    // Fulfillable consolidations allocated but not yet packed.
    private sealed class WaitingPoolFact
    {
        public int Count { get; set; }
        public DateTime? OldestUtc { get; set; }
    }
    }
