/*
 * Changes the state of order fulfillments stored in ManagerContext: status moves, sequence, notes
 * and custom-field edits, pack resets, merges, deletes and status recalculation. Status changes go
 * through ChangeStatusAsync, which stamps the user and time, saves, then publishes
 * OrderFulfillmentStateChangedEvent. Plain field edits go through UpdateAsync, which only saves.
 * Pack resets are passed to ISalesOrderService. Failures come back as ErrorOr errors, not
 * exceptions, with NotFound and UserRequired shared across methods.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Core;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Core;

/// <summary>
/// Status, order-management, merge and delete operations on order fulfillments. Status changes
/// publish OrderFulfillmentStateChangedEvent; completing also publishes
/// OrderFulfillmentCompletedEvent.
/// </summary>
public class OrderFulfillmentService : IOrderFulfillmentService
{
    /// <summary>
    /// The context is the one unit of work for every method here; each public write ends in a
    /// single SaveChangesAsync.
    /// </summary>
    private readonly ManagerContext _db;
    private readonly IPublisher _publisher;
    private readonly ISalesOrderService _salesOrderService;

    public OrderFulfillmentService(ManagerContext db, IPublisher publisher, ISalesOrderService salesOrderService)
    {
        _db = db;
        _publisher = publisher;
        _salesOrderService = salesOrderService;
    }

    /// <summary>
    /// These are expression-bodied properties, so each access builds a new Error value with the
    /// same code and message.
    /// </summary>
    private static Error NotFound => Error.NotFound("General.NotFound", "Can't find order fulfillment.");
    private static Error UserRequired => Error.Validation("General.Validation", "User associated with the operation can't be blank.");

    /// <summary>
    /// The number must match exactly, and the bool is wrapped in ErrorOr, so this call never
    /// returns an error result.
    /// </summary>
    public async Task<ErrorOr<bool>> FulfillmentExistsAsync(string fulfillmentNumber) =>
        await _db.OrderFulfillments.AnyAsync(f => f.OrderFulfillmentNumber == fulfillmentNumber).ConfigureAwait(false);

    public async Task<ErrorOr<Success>> CompleteFulfillmentAsync(Guid fulfillmentId, string updatedBy)
    {
        // CompletedUtc is set through the callback, so it is written in the same save as the
        // status. The change event is published inside ChangeStatusAsync before the completed
        // event below.
        var result = await ChangeStatusAsync(fulfillmentId, updatedBy, OrderFulfillmentStatus.Complete,
            f => f.CompletedUtc = DateTime.UtcNow).ConfigureAwait(false);
        // The completed event is sent only after a successful status change; a missing user or
        // fulfillment publishes nothing.
        if (!result.IsError)
            await _publisher.Publish(new OrderFulfillmentCompletedEvent(fulfillmentId)).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// No current-status check is made here, so any fulfillment can be put on hold.
    /// </summary>
    public Task<ErrorOr<Success>> HoldAsync(Guid fulfillmentId, string updatedBy) =>
        ChangeStatusAsync(fulfillmentId, updatedBy, OrderFulfillmentStatus.OnHold, null);

    /// <summary>Released fulfillments go back to Available; the recalculation then sets their status.</summary>
    public async Task<ErrorOr<Success>> ReleaseAsync(Guid fulfillmentId, string updatedBy)
    {
        var fulfillment = await _db.OrderFulfillments.FirstOrDefaultAsync(f => f.Id == fulfillmentId).ConfigureAwait(false);
        if (fulfillment is null)
            return NotFound;
        // Only OnHold can be released. Any other status, including Available, returns a validation
        // error and leaves the record unchanged.
        if (fulfillment.Status != OrderFulfillmentStatus.OnHold)
            return Error.Validation("General.Validation", "Only a fulfillment on hold can be released.");

        // ChangeStatusAsync looks the fulfillment up again; the context is already tracking it
        // from the query above.
        return await ChangeStatusAsync(fulfillmentId, updatedBy, OrderFulfillmentStatus.Available, null).ConfigureAwait(false);
    }

    /// <summary>
    /// Goes through UpdateAsync, so UpdatedBy and UpdatedDateTime are not touched and no event is
    /// published. The same holds for notes and custom fields.
    /// </summary>
    public Task<ErrorOr<Success>> ChangeSequenceAsync(Guid fulfillmentId, int sequence) =>
        UpdateAsync(fulfillmentId, f => f.Sequence = sequence);

    public Task<ErrorOr<Success>> SetNoteAsync(Guid fulfillmentId, string notes) =>
        UpdateAsync(fulfillmentId, f => f.Notes = notes);

    public Task<ErrorOr<Success>> SetCustomFieldAsync(Guid fulfillmentId, string value, string customField) =>
        SetCustomFieldValueAsync(fulfillmentId, customField, value);

    public Task<ErrorOr<Success>> ClearCustomFieldAsync(Guid fulfillmentId, string customField) =>
        SetCustomFieldValueAsync(fulfillmentId, customField, null);

    /// <summary>The full reset of the sales order service: packs and package items removed, lines not packed.</summary>
    public async Task<ErrorOr<Success>> ResetPacksAsync(Guid fulfillmentId, string updatedBy)
    {
        // The user is checked here because the sales order service receives it unchanged.
        if (string.IsNullOrWhiteSpace(updatedBy))
            return UserRequired;

        return await _salesOrderService.ResetSingleOrderFulfillmentPacksAsync(fulfillmentId, updatedBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> MergeFulfillmentsAsync(MergeFulfillmentsWithNames data, string updatedBy)
    {
        // Each number is looked up separately and projected to a nullable id, so a missing number
        // yields null instead of Guid.Empty.
        var sourceId = await _db.OrderFulfillments.Where(f => f.OrderFulfillmentNumber == data.SourceFulfillmentNumber)
            .Select(f => (Guid?)f.Id).FirstOrDefaultAsync().ConfigureAwait(false);
        var destinationId = await _db.OrderFulfillments.Where(f => f.OrderFulfillmentNumber == data.DestinationFulfillmentNumber)
            .Select(f => (Guid?)f.Id).FirstOrDefaultAsync().ConfigureAwait(false);
        // Both numbers must exist. When both name the same fulfillment, the ids match and the id
        // overload rejects the self-merge.
        if (sourceId is null || destinationId is null)
            return NotFound;

        return await MergeFulfillmentsAsync(new MergeFulfillmentsWithIds { SourceId = sourceId.Value, DestinationId = destinationId.Value }, updatedBy)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Moves the source's packages, documents and tags to the destination, joins non-blank notes
    /// with "; ", deletes the source and recalculates the destination. Both must be on the same
    /// order and neither complete.
    /// </summary>
    public async Task<ErrorOr<Success>> MergeFulfillmentsAsync(MergeFulfillmentsWithIds data, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return UserRequired;
        // This check comes before any query, so a self-merge costs no database round trip.
        if (data.SourceId == data.DestinationId)
            return Error.Validation("General.Validation", "A fulfillment can't be merged into itself.");

        // Packages, documents and tags are loaded together with both rows so they can be moved in
        // memory and saved in one call.
        var fulfillments = await _db.OrderFulfillments
            .Include(f => f.ShippingPackages).Include(f => f.Documents).Include(f => f.Tags)
            .Where(f => f.Id == data.SourceId || f.Id == data.DestinationId)
            .ToListAsync().ConfigureAwait(false);
        var source = fulfillments.FirstOrDefault(f => f.Id == data.SourceId);
        var destination = fulfillments.FirstOrDefault(f => f.Id == data.DestinationId);
        if (source is null || destination is null)
            return NotFound;
        // Order checks: existence first, then same order, then neither complete. Whichever check
        // fails first gives the error.
        if (source.OrderId != destination.OrderId)
            return Error.Validation("General.Validation", "Fulfillments of different orders can't be merged.");
        if (source.Status == OrderFulfillmentStatus.Complete || destination.Status == OrderFulfillmentStatus.Complete)
            return Error.Validation("General.Validation", "A complete fulfillment can't be merged.");

        // Each collection is copied with ToList so the loop does not enumerate a collection that
        // changes as items move over.
        foreach (var package in source.ShippingPackages.ToList())
            destination.ShippingPackages.Add(package);
        foreach (var document in source.Documents.ToList())
            destination.Documents.Add(document);
        // Only tags the destination lacks are added, so a tag on both ends up once. The source's
        // tag list is not cleared before the source is removed.
        foreach (var tag in source.Tags.Where(t => !destination.Tags.Contains(t)).ToList())
            destination.Tags.Add(tag);
        source.ShippingPackages.Clear();
        source.Documents.Clear();

        // Blank notes are dropped before joining. For example, destination "fragile" and source
        // "rush" give "fragile; rush", destination "fragile" and source "  " give "fragile", and
        // two blanks give "".
        destination.Notes = string.Join("; ", new[] { destination.Notes, source.Notes }.Where(s => !string.IsNullOrWhiteSpace(s)));
        destination.UpdatedBy = updatedBy;
        destination.UpdatedDateTime = DateTime.UtcNow;
        // Removal and the moves above are saved together, so a failed save leaves both
        // fulfillments unchanged.
        _db.OrderFulfillments.Remove(source);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The event names only the destination; no event is raised for the deleted source.
        await _publisher.Publish(new OrderFulfillmentStateChangedEvent(destination.Id, destination.OrderId)).ConfigureAwait(false);
        return Result.Success;
    }

    public Task<ErrorOr<Success>> DeleteAsync(Guid fulfillmentId, string? deletedBy = null) =>
        DeleteAsync([fulfillmentId], deletedBy);

    /// <summary>Complete fulfillments are refused; nothing is deleted unless every id is found.</summary>
    public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> fulfillmentIds, string? deletedBy = null)
    {
        // Duplicates are removed so the count check compares like with like. For example, [A, A,
        // B] becomes [A, B]; if both are found, 2 equals 2 and the delete goes ahead.
        var ids = fulfillmentIds.Distinct().ToList();
        var fulfillments = await _db.OrderFulfillments.Where(f => ids.Contains(f.Id)).ToListAsync().ConfigureAwait(false);
        // If any id is missing, the method returns before RemoveRange, so nothing is deleted. An
        // empty list finds zero of zero and returns Success without changes.
        if (fulfillments.Count != ids.Count)
            return NotFound;
        // One complete fulfillment in the set blocks the whole batch.
        if (fulfillments.Any(f => f.Status == OrderFulfillmentStatus.Complete))
            return Error.Validation("General.Validation", "A complete fulfillment can't be deleted.");

        _db.OrderFulfillments.RemoveRange(fulfillments);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public Task<ErrorOr<Success>> RecalculateAllStatusesAsync(Guid fulfillmentId) =>
        RecalculateAllStatusesForFulfillmentsAsync([fulfillmentId]);

    /// <summary>
    /// Held and complete fulfillments keep their status; otherwise a fulfillment with packed items in
    /// its packages is InProgress (stamping InProgressUtc once) and one without (no packages, or only
    /// the emptied ones a pack reset keeps) is Available.
    /// </summary>
    public async Task<ErrorOr<Success>> RecalculateAllStatusesForFulfillmentsAsync(IEnumerable<Guid> fulfillmentIds)
    {
        // Ids that match no fulfillment are skipped without an error.
        var ids = fulfillmentIds.Distinct().ToList();
        var fulfillments = await _db.OrderFulfillments.Include(f => f.ShippingPackages)
            .Where(f => ids.Contains(f.Id)).ToListAsync().ConfigureAwait(false);

        // OnHold and Complete are filtered out here, so recalculation never releases a hold or
        // reopens a completed fulfillment.
        foreach (var f in fulfillments.Where(f => f.Status is OrderFulfillmentStatus.Available or OrderFulfillmentStatus.InProgress))
        {
            // The test asks whether any ShippingPackageItem belongs to one of this fulfillment's
            // packages. Packages with no items do not count, so emptied packages leave the
            // fulfillment Available. This runs one query per fulfillment.
            if (await _db.ShippingPackageItems.AnyAsync(i => i.ShippingPackage.OrderFulfillmentId == f.Id).ConfigureAwait(false))
            {
                f.Status = OrderFulfillmentStatus.InProgress;
                // ??= keeps the first InProgress time. Going back to Available and returning later
                // does not restamp it.
                f.InProgressUtc ??= DateTime.UtcNow;
            }
            else
            {
                f.Status = OrderFulfillmentStatus.Available;
            }
        }

        // All status changes are saved at once, and no state-changed event is published from this
        // path.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    private async Task<ErrorOr<Success>> ChangeStatusAsync(Guid fulfillmentId, string updatedBy, OrderFulfillmentStatus status, Action<OrderFulfillment>? also)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return UserRequired;

        var fulfillment = await _db.OrderFulfillments.FirstOrDefaultAsync(f => f.Id == fulfillmentId).ConfigureAwait(false);
        if (fulfillment is null)
            return NotFound;

        // The fields are set before the callback runs, so the callback can override any of them,
        // as CompleteFulfillmentAsync does with CompletedUtc.
        fulfillment.Status = status;
        fulfillment.UpdatedBy = updatedBy;
        fulfillment.UpdatedDateTime = DateTime.UtcNow;
        also?.Invoke(fulfillment);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Publishing happens after the save, so an exception from SaveChangesAsync means no event
        // is sent.
        await _publisher.Publish(new OrderFulfillmentStateChangedEvent(fulfillment.Id, fulfillment.OrderId)).ConfigureAwait(false);
        return Result.Success;
    }

    private async Task<ErrorOr<Success>> UpdateAsync(Guid fulfillmentId, Action<OrderFulfillment> change)
    {
        var fulfillment = await _db.OrderFulfillments.FirstOrDefaultAsync(f => f.Id == fulfillmentId).ConfigureAwait(false);
        if (fulfillment is null)
            return NotFound;

        // The callback runs on the tracked entity, and SaveChangesAsync writes whatever it
        // changed.
        change(fulfillment);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    private Task<ErrorOr<Success>> SetCustomFieldValueAsync(Guid fulfillmentId, string customField, string? value)
    {
        // The field name must match the property name exactly and is case-sensitive. For example,
        // "customfield1" falls to the default arm and returns the unknown-field error.
        Action<OrderFulfillment>? change = customField switch
        {
            nameof(OrderFulfillment.CustomField1) => f => f.CustomField1 = value,
            nameof(OrderFulfillment.CustomField2) => f => f.CustomField2 = value,
            nameof(OrderFulfillment.CustomField3) => f => f.CustomField3 = value,
            nameof(OrderFulfillment.CustomField4) => f => f.CustomField4 = value,
            nameof(OrderFulfillment.CustomField5) => f => f.CustomField5 = value is null ? null : DateTime.Parse(value),
            _ => null
        };

        // An unknown field is rejected before any database access, using an already-completed
        // task.
        if (change is null)
            return Task.FromResult<ErrorOr<Success>>(Error.Validation("General.Validation", $"Unknown custom field '{customField}'."));

        return UpdateAsync(fulfillmentId, change);
    }
}
