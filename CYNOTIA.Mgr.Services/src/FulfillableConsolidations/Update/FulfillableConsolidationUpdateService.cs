/*
 * Replaces the set of pick tickets linked to a fulfillable consolidation with the set named in a
 * request, which comes in one of two forms: facility name with pick ticket numbers, or facility id
 * with pick ticket ids. The request is first narrowed to one form. The order process, the facility
 * and, for the named form, the packing process are then looked up, and an optional reordering step
 * runs. The wanted ticket ids are compared with those now linked, and the difference is written in
 * one transaction. Each failure is returned as an ErrorOr error rather than thrown.
 */
using System.Diagnostics.CodeAnalysis;

using ErrorOr;

using Mediator;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Update.Models;
using CYNOTIA.Mgr.Services.OrderProcesses;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Update;

public partial class FulfillableConsolidationUpdateService : FulfillableConsolidationServiceBase, IFulfillableConsolidationUpdateService {

  private readonly ILogger<FulfillableConsolidationUpdateService> _logger;
  private readonly IFulfillableConsolidationService _consolidationService;

  public FulfillableConsolidationUpdateService(
    ManagerContext db,
    IPublisher publisher,
    ILogger<FulfillableConsolidationUpdateService> logger,
    IFulfillableConsolidationService consolidationService)
    : base(db, publisher) {
    _logger = logger;
    _consolidationService = consolidationService;
  }

  /// <summary>
  /// Both public overloads funnel into ProcessUpdateAsync; the config argument is passed along, but
  /// nothing in the shown code reads it.
  /// </summary>
  public async Task<ErrorOr<Success>> UpdateAsync(Guid consolidationId, UpdateFulfillableConsolidationWithIds data, UpdateFulfillableConsolidationConfig config, string updatedBy, CancellationToken cancellationToken = default) =>
    await ProcessUpdateAsync(consolidationId, data, config, updatedBy, cancellationToken).ConfigureAwait(false);

  public async Task<ErrorOr<Success>> UpdateAsync(Guid consolidationId, UpdateFulfillableConsolidationWithNames data, UpdateFulfillableConsolidationConfig config, string updatedBy, CancellationToken cancellationToken = default) =>
    await ProcessUpdateAsync(consolidationId, data, config, updatedBy, cancellationToken).ConfigureAwait(false);

  /// <summary>
  /// The lookups and checks all return early on error before the transaction opens, so a failed
  /// check changes no consolidation links.
  /// </summary>
  private async Task<ErrorOr<Success>> ProcessUpdateAsync(Guid consolidationId, UpdateFulfillableConsolidationBase data, UpdateFulfillableConsolidationConfig config, string updatedBy, CancellationToken cancellationToken) {
    var consolidation = await _db.FulfillableConsolidations
      .FirstOrDefaultAsync(x => x.Id == consolidationId, cancellationToken).ConfigureAwait(false);
    if (consolidation is null) {
      return CmnErrors.NotFound("id", nameof(consolidation), consolidationId.ToString());
    }

    // Narrows the base type to the names or ids form; any other runtime type becomes a validation
    // error here.
    var updateParseResult = ParsedUpdateData.New(data);
    if (updateParseResult.IsError)
      return updateParseResult.FirstError;
    var parsedData = updateParseResult.Value;

    var orderProcessResult = await _consolidationService.GetOrderProcessAsync(consolidation.OrderId, cancellationToken).ConfigureAwait(false);
    if (orderProcessResult.IsError)
      return orderProcessResult.FirstError;
    var orderProcess = orderProcessResult.Value;

    Facility? facility = null;
    PackingProcess? packingProcess = null;
    // The facility is resolved from the form's name or id; the packing process only for the
    // ticket-number form, the id form leaves it null.
    if (parsedData.IsNamedData) {
      var factilityResult = await GetFacilityAsync(parsedData.DataWithNames.Facility, cancellationToken).ConfigureAwait(false);
      if (factilityResult.IsError)
        return factilityResult.FirstError;
      facility = factilityResult.Value;

      // The packing process comes from the order process's PackingProcessId, so the request's own
      // PackingProcess string is not read here.
      var packingProcResult = await GetOrderPackingProcessAsync(orderProcess.PackingProcessId, cancellationToken).ConfigureAwait(false);
      if (packingProcResult.IsError)
        return packingProcResult.FirstError;
      packingProcess = packingProcResult.Value;
    } else {
      var factilityResult = await ResolveFacilityAsync(new(parsedData.DataWithIds.FacilityId), cancellationToken).ConfigureAwait(false);
      if (factilityResult.IsError)
        return factilityResult.FirstError;
      facility = factilityResult.Value;
    }

    // A lookup may yield no facility, as the nullable type allows; that is only an error when the
    // order process demands one.
    if (orderProcess.RequireFacilityForFulfillableConsolidation && facility is null) {
      return OrderProcessErrors.FacilityIsRequiredForFulfillableConsolidation;
    }

    var canReorder = await CanReorderAsync(consolidation.OrderId, cancellationToken).ConfigureAwait(false);
    if (canReorder.IsError)
      return canReorder.FirstError;

    // Reordering runs only when CanReorderAsync says so, and it runs before the transaction below
    // is opened.
    if (canReorder.Value) {
      var reorder = await ReorderPickTicketsAsync(parsedData, orderProcess, facility, packingProcess, updatedBy, cancellationToken).ConfigureAwait(false);
      if (reorder.IsError)
        return reorder.FirstError;
    }

    var pickTicketIds = new List<Guid>();
    if (parsedData.IsNamedData) {
      // Ticket numbers are converted in batches of at most MAX_RECORD_TAKE_COUNT. If any batch
      // fails, the whole update stops before anything is written.
      foreach (var batch in parsedData.DataWithNames.PickTicketNumbers.Chunk(MAX_RECORD_TAKE_COUNT)) {
        var pickTicketIdsResult = await ConvertPickTicketNumbersToIdsAsync(
          batch,
          consolidation.OrderId,
          cancellationToken).ConfigureAwait(false);
        if (pickTicketIdsResult.IsError) {
          return pickTicketIdsResult.FirstError;
        }
        pickTicketIds.AddRange(pickTicketIdsResult.Value);
      }
    } else {
      // Ids are taken as given. An id that matches no pick ticket is simply not hit by the later
      // update filter.
      pickTicketIds.AddRange(parsedData.DataWithIds.PickTicketIds);
    }

    // Loads only the tickets now linked to this consolidation, as the baseline for the diff.
    var currentPickTickets = await _db.PickTickets
      .Where(pt => pt.PickTicketConsolidationId == consolidation.Id)
      .Select(pt => new {
        PickTicketId = pt.Id,
        pt.OrderId,
        pt.PickTicketConsolidationId
      })
      .ToListAsync(cancellationToken).ConfigureAwait(false);

    // Example: linked {A, B}, requested {B, C} gives toAdd {C} and toRemove {A}, while B is left
    // untouched. An empty request list detaches every linked ticket.
    var toAdd = pickTicketIds
     .Where(ptId => !currentPickTickets.Select(pt => pt.PickTicketId).Contains(ptId))
     .ToList();

    var toRemove = currentPickTickets
      .Where(pt => !pickTicketIds.Contains(pt.PickTicketId))
      .Select(pt => pt.PickTicketId)
      .ToList();

    // One timestamp is shared by both updates, so every row touched in this call records the same
    // time.
    var now = DateTime.UtcNow;

    await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
    try {
      // ExecuteUpdateAsync writes straight to the database without loading entities; the
      // empty-list guards skip needless round trips.
      if (toRemove.Count > 0) {
        await _db.PickTickets
          .Where(pt => toRemove.Contains(pt.Id))
           .ExecuteUpdateAsync(x => x
             .SetProperty(pt => pt.PickTicketConsolidationId, (Guid?)null)
             .SetProperty(pt => pt.UpdatedBy, updatedBy)
             .SetProperty(pt => pt.UpdatedDateTime, now), cancellationToken)
           .ConfigureAwait(false);
      }

      if (toAdd.Count > 0) {
        await _db.PickTickets
          .Where(pt => toAdd.Contains(pt.Id))
           .ExecuteUpdateAsync(x => x
             .SetProperty(pt => pt.PickTicketConsolidationId, (Guid?)consolidation.Id)
             .SetProperty(pt => pt.UpdatedBy, updatedBy)
             .SetProperty(pt => pt.UpdatedDateTime, now), cancellationToken)
           .ConfigureAwait(false);
      }
      // Both updates commit together or not at all.
      await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    } catch (Exception ex) {
      _logger.LogError(ex, "An error occurred while updating fulfillable consolidation database transaction.");
      // Rollback uses CancellationToken.None so it still runs when the caller's token has already
      // been cancelled; a cancellation inside the try also ends up here as an unexpected error.
      await transaction.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
      return Error.Unexpected("FulfillableConsolidation.UpdateFailed", "An internal error occurred while updating the fulfillable consolidation.");
    }

    return Result.Success;
  }

  /// <summary>
  /// Tagged union over the two request forms, so the service can branch on IsNamedData instead of
  /// repeating type tests.
  /// </summary>
  private class ParsedUpdateData {
    private ParsedUpdateData() { }
    public ParsedUpdateData(UpdateFulfillableConsolidationWithNames data) {
      IsNamedData = true;
      DataWithNames = data;
      DataWithIds = null;
    }
    public ParsedUpdateData(UpdateFulfillableConsolidationWithIds data) {
      IsNamedData = false;
      DataWithNames = null;
      DataWithIds = data;
    }

    /// <summary>
    /// These attributes tell the compiler that DataWithNames is non-null when IsNamedData is true
    /// and DataWithIds is non-null when it is false, which removes null warnings at the use sites.
    /// </summary>
    [MemberNotNullWhen(true, nameof(DataWithNames))]
    [MemberNotNullWhen(false, nameof(DataWithIds))]
    public bool IsNamedData { get; }
    public UpdateFulfillableConsolidationWithNames? DataWithNames { get; }
    public UpdateFulfillableConsolidationWithIds? DataWithIds { get; }

    /// <summary>
    /// The names form is tested first. A plain UpdateFulfillableConsolidationBase instance matches
    /// neither form and gets the validation error.
    /// </summary>
    public static ErrorOr<ParsedUpdateData> New(UpdateFulfillableConsolidationBase data) {
      if (data is UpdateFulfillableConsolidationWithNames namedData) {
        return new ParsedUpdateData(namedData);
      }
      if (data is UpdateFulfillableConsolidationWithIds idData) {
        return new ParsedUpdateData(idData);
      }
      return Error.Validation("General.Validation", "Invalid object type for consolidation update.");
    }
  }
}
