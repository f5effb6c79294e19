/*
 * Builds the packing view of the pick/pack tracker from the database. It reads one fact per
 * consolidation line that has packs and rolls those up into one work row per consolidation. It
 * then loads the shipping packages and their pack events as that row's breakdown. When a facility
 * list is given, it also counts consolidations still waiting to be packed. Every query is
 * read-only (`AsNoTracking`). The private fact classes are only intermediate shapes between the EF
 * projections and the tracker models.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Sources;

/// <summary>
/// Tracker source for the packing mode of the fulfillment tablet app. `LoadAsync` is the single
/// entry point and calls the package and backlog loaders itself.
/// </summary>
public class PackingTrackerSource : IPickPackTrackerSource
    {
        private readonly ManagerContext _db;

        public PackingTrackerSource(ManagerContext db) => _db = db;

        /// <summary>
        /// Mode and app type this source answers for, as reported through `IPickPackTrackerSource`.
        /// </summary>
        public PickPackTrackerMode Mode => PickPackTrackerMode.Packing;
        public TabletAppType World => TabletAppType.CynotiaFulfillment;

        // Consolidation-line + pack facts for the packing pipeline, with the packages attached as children.
        public async Task<ErrorOr<TrackerFactSet>> LoadAsync(
            ReportPickPackTrackerFormData data, DateTime nowUtc, CancellationToken cancellationToken = default)
        {
            var facilityIds = data.FacilityIds;
            var zoneIds = data.ZoneIds;

            // Only lines with at least one pack are read, so a consolidation appears here once
            // packing has begun on it. Consolidations with no packs are counted separately by
            // `LoadBacklogsAsync`.
            var q = _db.FulfillableConsolidationLines.AsNoTracking()
                .Where(l => l.Consolidation.Status == PickTicketConsolidationStatus.Available
                            && l.Packs.Any())
                .Where(l => _openStatuses.Contains(l.Consolidation.Status));

            // A null facility list applies no facility filter, while a non-null list restricts
            // rows to its facilities.
            if (facilityIds != null)
                q = q.Where(l => l.Consolidation.FacilityId != null && facilityIds.Contains(l.Consolidation.FacilityId.Value));

            if (zoneIds != null && zoneIds.Count > 0)
            {
                // An empty zone list applies no zone filter.
                q = q.Where(l => l.PickTicketLine.PickLocation!.ZoneId != null && zoneIds.Contains(l.PickTicketLine.PickLocation.ZoneId.Value));
            }

            // Projected in SQL so that pack sums and maximums are computed per line in the
            // database rather than by loading the pack rows.
            var rows = await q.Select(l => new PackLineFact
                {
                    ConsolidationId = l.ConsolidationId,
                    ConsolidationStatus = l.Consolidation.Status,
                    StartedUtc = l.Consolidation.InProgressUtc,
                    OrderId = l.Consolidation.Order.Id,
                    OrderNumber = l.Consolidation.Order.OrderNumber,
                    OrderType = l.Consolidation.Order.Type,
                    ShipByUtc = ((FulfillableOrder)l.Consolidation.Order).ShipByUtc,
                    OrderLineId = l.PickTicketLine.OrderLineId,
                    ZoneId = l.PickTicketLine.PickLocation!.ZoneId,
                    Customer = l.Consolidation.Order.Client != null ? l.Consolidation.Order.Client.ClientName : null,
                    Facility = l.Consolidation.Facility != null ? l.Consolidation.Facility.Name : null,
                    Quantity = l.Quantity,
                    PackStatus = l.PackStatus,
                    ShortId = l.Short != null ? l.Short.Id : null,
                    ShortedQuantity = l.Short != null ? l.Short.ShortedQuantity : 0,
                    PackedQuantity = l.Packs.Sum(p => p.Quantity),
                    LastPackUtc = l.Packs.Max(p => (DateTime?)p.CreatedDateTime),
                    PackActive = l.Device != null || l.PackActive || l.PackStatus == PackStatus.PartiallyPacked,
                    ClaimDeviceName = l.Device != null ? l.Device.Name : null,
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            // Distinct ids keep the package query's `IN` list from repeating a consolidation that
            // has several lines.
            var consolidationIds = rows.Select(r => r.ConsolidationId).Distinct().ToList();
            var packagesByConsolidation = await LoadPackagesAsync(consolidationIds, cancellationToken).ConfigureAwait(false);

            var packBreakdowns = new Dictionary<Guid, List<TrackerBreakdownFact>>();
            foreach (var (cId, packages) in packagesByConsolidation)
            {
                // This is left as a lazy query over `rows`. `ToBreakdown` enumerates it only when
                // a package's own pack events name no device.
                var claimDevices = rows.Where(r => r.ConsolidationId == cId)
                    .Select(r => r.ClaimDeviceName);
                packBreakdowns[cId] = packages
                    .Select(package => ToBreakdown(package, claimDevices))
                    .ToList();
            }

            // One work row per consolidation, rolled up from its pack lines, with its packages as the breakdown.
            var work = rows
                .GroupBy(r => r.ConsolidationId)
                .Select(g =>
                {
                    // Order, facility, customer and status all come from the consolidation, so
                    // every line in the group carries the same values and the first line can
                    // supply them.
                    var r = g.First();
                    return new TrackerWorkFact
                    {
                        Key = r.ConsolidationId.ToString(),
                        Status = r.ConsolidationStatus.ToString(),
                        StartedUtc = r.StartedUtc,
                        Url = TrackerFactRules.OrderUrl(r.OrderType, r.OrderId, $"editOrderFulfillmentId={r.ConsolidationId}"),
                        Number = r.OrderNumber,
                        ShipByUtc = r.ShipByUtc,
                        Customer = r.Customer,
                        Scope = r.Facility,
                        UnitsRequired = g.Sum(l => l.Quantity),
                        UnitsDone = g.Sum(l => l.PackedQuantity),
                        UnitsShorted = ShortedUnits(g),
                        LinesTotal = CountOrderLines(g),
                        LinesDone = CountCompletedOrderLines(g),
                        OrdersTotal = 1,
                        OrdersDone = g.All(l => IsDone(l.PackStatus)) ? 1 : 0,
                        LastActivityUtc = g.Max(l => l.LastPackUtc),
                        Breakdown = packBreakdowns.GetValueOrDefault(g.Key) ?? [],
                    };
                })
                .ToList();

            // Backlogs are loaded only for a non-empty facility list. With a null or empty list
            // the set carries no backlog rows.
            var backlogs = facilityIds is { Count: > 0 } ? await LoadBacklogsAsync(facilityIds, nowUtc, cancellationToken).ConfigureAwait(false) : [];

            return new TrackerFactSet
            {
                HasScopeSplit = true,
                ScopeNoun = "facility",
                RowNoun = "order",
                BreakdownNoun = "package",
                DoneVerb = "packed",
                Work = work,
                Backlogs = backlogs,
            };
        }

        // Packages for the given consolidations, with per-package units/lines and the users /
        // devices that created pack events, in one bounded pass per collection.
        private async Task<Dictionary<Guid, List<PackageFact>>> LoadPackagesAsync(
            List<Guid> consolidationIds, CancellationToken cancellationToken)
        {
            // Returns early so an empty id list never reaches the database.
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

            // When no packages exist, the pack-event query is skipped.
            if (packages.Count == 0)
                return [];

            // Events are selected by consolidation, not by package id. Events whose package was
            // not loaded above simply find no match in the lookup below.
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
                if (eventsByPackage.TryGetValue(package.PackageId, out var packageEvents))
                {
                    package.Users = packageEvents.Select(e => e.UserName).ToList();
                    package.Devices = packageEvents.Select(e => e.DeviceName).ToList();
                    package.LastActivityUtc = packageEvents.Max(e => (DateTime?)e.PackedUtc);
                }
            }

            // Packages are ordered by number, then by label ignoring case, so packages that share
            // a number have a stable order.
            return packages
                .GroupBy(p => p.ConsolidationId)
                .ToDictionary(g => g.Key, g => g.OrderBy(p => p.PackageNumber).ThenBy(p => p.Label, StringComparer.OrdinalIgnoreCase).ToList());
        }

        private static TrackerBreakdownFact ToBreakdown(PackageFact package, IEnumerable<string?> claimDevices)
        {
            // Devices from the package's own pack events win. When none are named, the devices
            // claiming the consolidation's lines stand in.
            var devices = DistinctNames(package.Devices);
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
            // A blank label falls back to the package number, and a tracking number is appended
            // when present. For example, label null, number 3 and tracking " T100 " give "Package
            // 3 - T100".
            var name = string.IsNullOrWhiteSpace(package.Label) ? $"Package {package.PackageNumber}" : package.Label.Trim();
            return string.IsNullOrWhiteSpace(package.TrackingNumber) ? name : $"{name} - {package.TrackingNumber.Trim()}";
        }

        // Fulfillable consolidations with no pack lines yet: the allocated work waiting to be packed.
        private async Task<List<TrackerBacklogFact>> LoadBacklogsAsync(
            List<Guid> facilityIds, DateTime nowUtc, CancellationToken cancellationToken)
        {
            // This is the complement of the main query: available consolidations that have lines
            // but no line with any pack. `OfType` narrows the lines so `Packs` can be reached.
            var query = _db.FulfillableConsolidations.AsNoTracking()
                .Where(c => c.Status == PickTicketConsolidationStatus.Available
                            && c.Lines.Any()
                            && !c.Lines.OfType<FulfillableConsolidationLine>().Any(l => l.Packs.Any()));
            if (facilityIds != null)
                query = query.Where(c => c.FacilityId != null && facilityIds.Contains(c.FacilityId.Value));

            // Grouping on a constant produces the count and oldest creation time in one query.
            // With no matching rows there is no group, `waiting` is null, and both numbers fall
            // back to 0.
            var waiting = await query
                .GroupBy(c => 1)
                .Select(g => new WaitingPoolFact { Count = g.Count(), OldestUtc = g.Min(c => (DateTime?)c.CreatedDateTime) })
                .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

            return
            [
                new TrackerBacklogFact
                {
                    Key = "awaiting-allocation",
                    Label = "Waiting to pack",
                    Count = waiting?.Count ?? 0,
                    SecondaryCount = MinutesSince(waiting?.OldestUtc, nowUtc),
                    NoteFormat = "oldest waiting {0} min",
                    IsWarning = true,
                },
            ];
        }

        /// <summary>
        /// Groups by short id so a short shared by several lines is counted once. For example,
        /// lines with short A (3) twice and short B (2) give 3 + 2 = 5, not 8.
        /// </summary>
        private static int ShortedUnits(IEnumerable<PackLineFact> lines) =>
            lines
                .Where(l => l.ShortId != null)
                .GroupBy(l => l.ShortId!.Value)
                .Sum(shorts => shorts.First().ShortedQuantity);

        private static int CountOrderLines(IEnumerable<PackLineFact> lines) =>
            lines.Select(l => l.OrderLineId).Distinct().Count();

        /// <summary>
        /// An order line is complete only when all of its pack lines are done. For example, order
        /// line X with statuses Packed and PartiallyPacked counts 0, while Y with Packed and
        /// Skipped counts 1.
        /// </summary>
        private static int CountCompletedOrderLines(IEnumerable<PackLineFact> lines) =>
            lines
                .GroupBy(l => l.OrderLineId)
                .Count(group => group.All(l => IsDone(l.PackStatus)));

        /// <summary>
        /// Drops null or blank names, removes repeats ignoring case and sorts them, so "dev1" and
        /// "DEV1" yield one entry.
        /// </summary>
        private static List<string> DistinctNames(IEnumerable<string?> names) =>
            names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n!).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>
        /// Floors elapsed minutes and clamps a future timestamp to 0. For example, 90.7 minutes
        /// gives 90, a start 5 minutes in the future gives 0, and null gives 0.
        /// </summary>
        private static int MinutesSince(DateTime? utc, DateTime nowUtc) =>
            utc == null ? 0 : (int)Math.Floor((nowUtc - utc.Value).TotalMinutes is var m && m > 0 ? m : 0);

        /// <summary>
        /// Packed, packed with short packs, and skipped count as done. Every other status, such as
        /// partially packed, leaves the line open.
        /// </summary>
        private static bool IsDone(CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus status) =>
            status is CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus.Packed or CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus.PackedWithShortPacks or CYNOTIA.Mgr.Dom.Entities.Enums.PackStatus.Skipped;

    /// <summary>
    /// Consolidation statuses that the main query accepts.
    /// </summary>
    private static readonly PickTicketConsolidationStatus[] _openStatuses = [PickTicketConsolidationStatus.Available, PickTicketConsolidationStatus.InProgress];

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

    /// <summary>
    /// One pack event reduced to its package, user, device and time. `LoadPackagesAsync` groups
    /// these by package to fill in each package's history.
    /// </summary>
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
        /// <summary>
        /// Nullable so the `Min` aggregate in `LoadBacklogsAsync` projects into it directly.
        /// </summary>
        public DateTime? OldestUtc { get; set; }
    }
    }
