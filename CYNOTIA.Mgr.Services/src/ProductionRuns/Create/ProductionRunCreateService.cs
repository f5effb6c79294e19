/*
 * Validates production-run requests and writes runs and their lines through the shared context
 * `_db`. Each public method first runs read-only queries (AsNoTracking) and returns an ErrorOr
 * error at the first rule that fails. Only then does it add entities and call SaveChangesAsync
 * once. CreateAsync and CreateForWorkOrderAsync number a new run through GetNextRunNumberAsync.
 * The work-order paths fetch lines with GetKitLinesAsync and pass them to AddProductionRunLines,
 * which numbers them after a given start and leaves saving to the caller. AddLineAsync is the only
 * method here that publishes a ProductionRunStateChangedEvent, and it does so after its save.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Create;

/// <summary>
/// <para>Service: ProductionRunCreateService</para>
/// <para>Purpose: the production-run command methods — create a run from explicit order lines,
/// auto-create a run for a work-order's kit lines, attach a work-order to an existing run and append a
/// single line. Reads/writes via <c>_db</c> (inherited from <see cref="ProductionRunServiceBase"/>).</para>
/// <para>In auto-create the kit check is a fulfillment-type <c>Kit OR KitConfigurable</c> predicate and a run counts as
/// covering when <c>SUM(Qty) &gt;= Quantity</c> for every kit line; in explicit create <c>Lines</c> is
/// required, each line must be a kit line of the run's facility and may not exceed its open quantity.</para>
/// </summary>
public class ProductionRunCreateService : ProductionRunServiceBase, IProductionRunCreateService
{
    /// <summary>
    /// Used by AddLineAsync to announce the change once the new line has been saved.
    /// </summary>
    private readonly IPublisher _publisher;
    /// <summary>
    /// Written only by CreateAsync, after the new run has been saved.
    /// </summary>
    private readonly ILogger<ProductionRunCreateService> _logger;

    public ProductionRunCreateService(ManagerContext db, IPublisher publisher, ILogger<ProductionRunCreateService> logger)
        : base(db)
    {
        _publisher = publisher;
        _logger = logger;
    }

    #region Create

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(
        CreateProductionRun data,
        string createdBy,
        CancellationToken cancellationToken = default)
    {
        // Normalizes the request: lines with zero or negative quantity are dropped, and duplicate
        // order-line ids are merged by summing their quantities. Example: (A,2), (A,3), (B,0)
        // becomes {A:5}, and B disappears. A null Lines collection is treated as empty.
        var lines = (data.Lines ?? Array.Empty<CreateProductionRunLine>())
            .Where(l => l.Quantity > 0)
            .GroupBy(l => l.OrderLineId)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Quantity));

        // The filter above can remove every entry, so an all-zero request also fails here. It
        // never produces a run with no lines.
        if (lines.Count == 0)
            return ProductionRunErrors.LinesRequired;

        // The lines check runs before the facility checks, so a request missing both reports
        // LinesRequired. The facilityId bound here is used by the per-line facility comparison and
        // by the new run.
        if (data.FacilityId is Guid facilityId)
        {
            if (!await _db.Facilities.AnyAsync(f => f.Id == facilityId, cancellationToken)
                    .ConfigureAwait(false))
                return ProductionRunErrors.FacilityNotFound;
        }
        else
        {
            return ProductionRunErrors.FacilityRequired;
        }

        var orderLineIds = lines.Keys.ToList();
        // One query loads every requested line. Two subqueries report whether its OrderId belongs
        // to a work order and, if so, that order's facility. Ids that match no order line are
        // simply absent from the result.
        var lineRows = await _db.ItemOrderLines.AsNoTracking()
            .Where(ol => orderLineIds.Contains(ol.Id))
            .Select(ol => new
            {
                ol.Id,
                ol.Quantity,
                ol.ItemMasterId,
                ol.SourceItemBomVersionId,
                ol.FulfillmentTypeSnapshot,
                ol.Notes,
                ol.BgColor,
                ol.FgColor,
                IsWorkOrder = _db.WorkOrders.Any(wo => wo.Id == ol.OrderId),
                WorkOrderFacilityId = _db.WorkOrders
                    .Where(wo => wo.Id == ol.OrderId)
                    .Select(wo => wo.FacilityId)
                    .FirstOrDefault(),
            })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        var byLine = lineRows.ToDictionary(x => x.Id);
        // Checks run per id in dictionary order, in this sequence: existence, then kit
        // eligibility, then facility. The first failure is returned, so a request with several bad
        // lines reports only one.
        foreach (var orderLineId in orderLineIds)
        {
            if (!byLine.TryGetValue(orderLineId, out var ol))
                return ProductionRunErrors.OrderLineNotFound(orderLineId);
            if (!ol.IsWorkOrder
                || ol.ItemMasterId is null
                || ol.FulfillmentTypeSnapshot is not (FulfillmentType.Kit or FulfillmentType.KitConfigurable))
                return ProductionRunErrors.OrderLineNotKit(orderLineId);
            if (ol.WorkOrderFacilityId != facilityId)
                return ProductionRunErrors.LinesFacilityMismatch;
        }

        // Totals, per order line, the quantity already placed on production-run lines in any run.
        // This total is what makes the open-quantity limit hold across runs.
        var existingCounts = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => orderLineIds.Contains(l.OrderLineId))
            .GroupBy(l => l.OrderLineId)
            .Select(g => new { OrderLineId = g.Key, Qty = g.Sum(x => x.Quantity) })
            .ToDictionaryAsync(x => x.OrderLineId, x => x.Qty, cancellationToken)
            .ConfigureAwait(false);
        foreach (var (orderLineId, qty) in lines)
        {
            // Example: order line quantity 10 with 7 already on run lines gives openQty 3, and a
            // request for 4 fails with ExceedsOpenQuantity carrying 3. A line with no run lines
            // yet defaults to 0 and is open for its full quantity.
            var openQty = byLine[orderLineId].Quantity - existingCounts.GetValueOrDefault(orderLineId);
            if (qty > openQty)
                return ProductionRunErrors.ExceedsOpenQuantity(orderLineId, openQty);
        }

        var now = DateTime.UtcNow;
        // No validation step remains past this point, so a number is only drawn for a run that
        // will be saved.
        var nextNumber = await GetNextRunNumberAsync(cancellationToken).ConfigureAwait(false);

        // The format pads the number to at least three digits: 7 becomes PRODUCTION007, and 1234
        // becomes PRODUCTION1234.
        var job = new Dom.Entities.ProductionRun
        {
            RunNumber = nextNumber,
            ProductionRunNumber = $"PRODUCTION{nextNumber:000}",
            Status = ProductionRunStatus.Draft,
            Sequence = data.Sequence,
            Notes = data.Notes,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5,
            FacilityId = facilityId,
            UpdatedBy = createdBy,
            UpdatedDateTime = now,
            CreatedDateTime = now,
        };
        _db.ProductionRuns.Add(job);

        // Run lines are numbered from 1 in the enumeration order of the merged dictionary, one
        // line per distinct order line.
        var lineNumber = 0;
        foreach (var (orderLineId, quantity) in lines)
        {
            // The null-forgiving ItemMasterId below relies on the kit check above, which rejected
            // any line without an item master.
            var projection = byLine[orderLineId];
            lineNumber++;
            _db.ProductionRunLines.Add(new Dom.Entities.ProductionRunLine
            {
                LineNumber = lineNumber,
                Quantity = quantity,
                ItemMasterId = projection.ItemMasterId!.Value,
                OrderLineId = orderLineId,
                ProductionRunId = job.Id,
                WorkStationId = null,
                SourceItemBomVersionId = projection.SourceItemBomVersionId,
                AssemblyStatus = AssemblyStatus.NotAssembled,
                Notes = projection.Notes,
                BgColor = projection.BgColor,
                FgColor = projection.FgColor,
                UpdatedBy = createdBy,
                UpdatedDateTime = now,
                CreatedDateTime = now,
            });
        }

        // The run and all of its lines are written in this single SaveChangesAsync call.
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        _logger.LogInformation(
            "Created production run {ProductionRunId} ({Number}) with {LineCount} line(s).",
            job.Id, job.ProductionRunNumber, lines.Count);

        return job.Id;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid?>> CreateForWorkOrderAsync(
        Guid workOrderId,
        string createdBy,
        CancellationToken cancellationToken = default)
    {
        // Only the id and facility are projected; the facility becomes the new run's facility.
        var workOrder = await _db.WorkOrders.AsNoTracking()
            .Where(wo => wo.Id == workOrderId)
            .Select(wo => new { wo.Id, wo.FacilityId })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (workOrder is null)
            return ProductionRunErrors.WorkOrderNotFound;

        var kitLines = await GetKitLinesAsync(workOrderId, cancellationToken).ConfigureAwait(false);
        // A work order with no kit lines is not an error. The caller gets a null id, and nothing
        // is written.
        if (kitLines.Count == 0)
            return (Guid?)null;

        // Idempotent: an earlier auto-create may already cover these lines.
        var alreadyCovered = await FindRunCoveringAsync(kitLines, cancellationToken).ConfigureAwait(false);
        // When an existing run covers every kit line, its id is returned and no run, number or
        // line is created.
        if (alreadyCovered is not null)
            return alreadyCovered;

        var now = DateTime.UtcNow;
        var nextNumber = await GetNextRunNumberAsync(cancellationToken).ConfigureAwait(false);

        var job = new Dom.Entities.ProductionRun
        {
            RunNumber = nextNumber,
            ProductionRunNumber = $"PRODUCTION{nextNumber:000}",
            Status = ProductionRunStatus.Draft,
            FacilityId = workOrder.FacilityId,
            UpdatedBy = createdBy,
            UpdatedDateTime = now,
            CreatedDateTime = now,
        };
        _db.ProductionRuns.Add(job);
        // Starting at 0 makes the lines number 1, 2, ... Each line is copied at its order line's
        // full quantity.
        AddProductionRunLines(job.Id, kitLines, 0, createdBy, now);

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return job.Id;
    }

    #endregion

    #region Attach / append

    /// <inheritdoc />
    public async Task<ErrorOr<Success>> AttachWorkOrderAsync(
        Guid workOrderId,
        Guid runId,
        string createdBy,
        CancellationToken cancellationToken = default)
    {
        var workOrder = await _db.WorkOrders.AsNoTracking()
            .Where(wo => wo.Id == workOrderId)
            .Select(wo => new { wo.Id, wo.FacilityId })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (workOrder is null)
            return ProductionRunErrors.WorkOrderNotFound;

        // Loaded with tracking because its UpdatedBy and UpdatedDateTime are changed below and
        // saved with the new lines.
        var run = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.Id == runId, cancellationToken)
            .ConfigureAwait(false);
        if (run is null)
            return ProductionRunErrors.NotFound;

        // The run and the work order must share a facility; otherwise nothing is attached.
        if (run.FacilityId != workOrder.FacilityId)
            return ProductionRunErrors.FacilityMismatch(runId);

        var kitLines = await GetKitLinesAsync(workOrderId, cancellationToken).ConfigureAwait(false);
        // A work order without kit lines still returns success, and the run's audit fields stay
        // unchanged.
        if (kitLines.Count == 0)
            return Result.Success;

        var now = DateTime.UtcNow;
        var nextLineNumber = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => l.ProductionRunId == runId)
            .MaxAsync(l => (int?)l.LineNumber, cancellationToken).ConfigureAwait(false) ?? 0;

        AddProductionRunLines(runId, kitLines, nextLineNumber, createdBy, now);
        run.UpdatedBy = createdBy;
        run.UpdatedDateTime = now;

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return Result.Success;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> AddLineAsync(
        Guid runId,
        Guid orderLineId,
        int quantity,
        string createdBy,
        CancellationToken cancellationToken = default)
    {
        // Checked before any query, so a zero or negative quantity costs no database round trip.
        if (quantity < 1)
            return ProductionRunErrors.QuantityRequired;

        // Tracked for the same reason as in AttachWorkOrderAsync: its audit fields are updated on
        // save.
        var run = await _db.ProductionRuns.FirstOrDefaultAsync(r => r.Id == runId, cancellationToken)
            .ConfigureAwait(false);
        if (run is null)
            return ProductionRunErrors.NotFound;

        // Uses the same projection and the same kit rules as CreateAsync, applied to one line.
        var orderLine = await _db.ItemOrderLines.AsNoTracking()
            .Where(ol => ol.Id == orderLineId)
            .Select(ol => new
            {
                ol.Id,
                ol.Quantity,
                ol.ItemMasterId,
                ol.SourceItemBomVersionId,
                ol.FulfillmentTypeSnapshot,
                ol.Notes,
                ol.BgColor,
                ol.FgColor,
                IsWorkOrder = _db.WorkOrders.Any(wo => wo.Id == ol.OrderId),
                WorkOrderFacilityId = _db.WorkOrders
                    .Where(wo => wo.Id == ol.OrderId)
                    .Select(wo => wo.FacilityId)
                    .FirstOrDefault(),
            })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (orderLine is null)
            return ProductionRunErrors.OrderLineNotFound(orderLineId);
        if (!orderLine.IsWorkOrder
            || orderLine.ItemMasterId is null
            || orderLine.FulfillmentTypeSnapshot is not (FulfillmentType.Kit or FulfillmentType.KitConfigurable))
            return ProductionRunErrors.OrderLineNotKit(orderLineId);
        // The line's work-order facility is compared with the run's stored facility, not with any
        // value from the request.
        if (orderLine.WorkOrderFacilityId != run.FacilityId)
            return ProductionRunErrors.LinesFacilityMismatch;

        // Sums quantity over every run, not just this one. The cast gives null when the order line
        // has no run lines yet.
        var existingQty = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => l.OrderLineId == orderLineId)
            .SumAsync(l => (int?)l.Quantity, cancellationToken).ConfigureAwait(false);
        // Example: order quantity 8 with 5 already placed gives openQty 3, so any quantity from 1
        // to 3 is accepted.
        var openQty = orderLine.Quantity - (existingQty ?? 0);
        if (quantity > openQty)
            return ProductionRunErrors.ExceedsOpenQuantity(orderLineId, openQty);

        var now = DateTime.UtcNow;
        var nextLineNumber = await _db.ProductionRunLines.AsNoTracking()
            .Where(l => l.ProductionRunId == runId)
            .MaxAsync(l => (int?)l.LineNumber, cancellationToken).ConfigureAwait(false) ?? 0;

        // Appends after the run's current highest line number. For an empty run, the new line gets
        // 1.
        var line = new Dom.Entities.ProductionRunLine
        {
            LineNumber = nextLineNumber + 1,
            Quantity = quantity,
            ItemMasterId = orderLine.ItemMasterId!.Value,
            OrderLineId = orderLineId,
            ProductionRunId = runId,
            WorkStationId = null,
            SourceItemBomVersionId = orderLine.SourceItemBomVersionId,
            AssemblyStatus = AssemblyStatus.NotAssembled,
            Notes = orderLine.Notes,
            BgColor = orderLine.BgColor,
            FgColor = orderLine.FgColor,
            UpdatedBy = createdBy,
            UpdatedDateTime = now,
            CreatedDateTime = now,
        };
        _db.ProductionRunLines.Add(line);

        run.UpdatedBy = createdBy;
        run.UpdatedDateTime = now;

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Published only after the save succeeds, with null as the second argument. If Publish
        // throws, the line is already stored.
        await _publisher.Publish(new ProductionRunStateChangedEvent(runId, null), cancellationToken).ConfigureAwait(false);

        // Read after the save, so it reflects the id as stored.
        return line.Id;
    }

    #endregion
    #region Helpers

    /// <summary>Next run number: the current maximum plus one.</summary>
    private async Task<int> GetNextRunNumberAsync(CancellationToken cancellationToken)
    {
        // The nullable cast makes an empty table give null, so the first run number is 1.
        var maxRunNumber = await _db.ProductionRuns
            .Select(r => (int?)r.RunNumber)
            .MaxAsync(cancellationToken).ConfigureAwait(false);
        return (maxRunNumber ?? 0) + 1;
    }

    /// <summary>
    /// The qualifying kit order lines of a work-order, in line-number order.
    /// </summary>
    private async Task<List<KitLineProjection>> GetKitLinesAsync(Guid workOrderId, CancellationToken cancellationToken)
    {
        // A kit line is one that has an item master and a fulfillment snapshot of Kit or
        // KitConfigurable. These are the same rules that CreateAsync and AddLineAsync check one line at a
        // time.
        return await _db.ItemOrderLines.AsNoTracking()
            .Where(ol => ol.OrderId == workOrderId
                         && ol.ItemMasterId != null
                         && (ol.FulfillmentTypeSnapshot == FulfillmentType.Kit
                             || ol.FulfillmentTypeSnapshot == FulfillmentType.KitConfigurable))
            .OrderBy(ol => ol.LineNumber)
            .Select(ol => new KitLineProjection
            {
                OrderLineId = ol.Id,
                Quantity = ol.Quantity,
                ItemMasterId = ol.ItemMasterId!.Value,
                SourceItemBomVersionId = ol.SourceItemBomVersionId,
                Notes = ol.Notes,
                BgColor = ol.BgColor,
                FgColor = ol.FgColor,
            })
            .ToListAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sums quantities per (run, order line) in the database, then in memory keeps a run only if,
    /// for every kit line, that run holds at least the line's quantity. It returns the first
    /// qualifying run id, or null. Only runs with at least one line for these order lines are
    /// considered. Example: kit lines A(5) and B(2); run R holding A:5, B:1 fails, while run S
    /// holding A:6, B:2 covers. When several runs qualify, the pick follows the order of the query
    /// result.
    /// </summary>
    private async Task<Guid?> FindRunCoveringAsync(
        IReadOnlyList<KitLineProjection> kitLines,
        CancellationToken cancellationToken)
    {
        var orderLineIds = kitLines.Select(k => k.OrderLineId).ToList();

        var coverage = await _db.ProductionRunLines
            .Where(l => orderLineIds.Contains(l.OrderLineId))
            .GroupBy(l => new { l.ProductionRunId, l.OrderLineId })
            .Select(g => new { g.Key.ProductionRunId, g.Key.OrderLineId, Qty = g.Sum(x => x.Quantity) })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        return coverage
            .GroupBy(x => x.ProductionRunId)
            .Where(run => kitLines.All(k =>
                run.Any(x => x.OrderLineId == k.OrderLineId && x.Qty >= k.Quantity)))
            .Select(run => (Guid?)run.Key)
            .FirstOrDefault();
    }

    /// <summary>
    /// Adds one tracked line per kit line, numbered consecutively after startingLineNumber, with
    /// every line set to NotAssembled and no workstation. Nothing is saved here; the caller's
    /// SaveChangesAsync writes them.
    /// </summary>
    private void AddProductionRunLines(
        Guid productionRunId,
        IReadOnlyList<KitLineProjection> kitLines,
        int startingLineNumber,
        string createdBy,
        DateTime now)
    {
        var lineNumber = startingLineNumber;
        foreach (var kit in kitLines)
        {
            lineNumber++;
            _db.ProductionRunLines.Add(new Dom.Entities.ProductionRunLine
            {
                LineNumber = lineNumber,
                Quantity = kit.Quantity,
                ItemMasterId = kit.ItemMasterId,
                OrderLineId = kit.OrderLineId,
                ProductionRunId = productionRunId,
                WorkStationId = null,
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
    }

    /// <summary>
    /// In-memory shape of one kit order line. ItemMasterId is non-nullable because GetKitLinesAsync
    /// only selects lines whose item master is set.
    /// </summary>
    private sealed class KitLineProjection
    {
        public Guid OrderLineId { get; set; }
        public int Quantity { get; set; }
        public int ItemMasterId { get; set; }
        public Guid? SourceItemBomVersionId { get; set; }
        public string? Notes { get; set; }
        public string? BgColor { get; set; }
        public string? FgColor { get; set; }
    }

    #endregion
}
