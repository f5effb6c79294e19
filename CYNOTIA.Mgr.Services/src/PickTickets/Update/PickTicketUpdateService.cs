/*
 * Updates existing pick tickets in four ways: copying metadata from their order, reassigning the
 * picking process, applying a partial patch with optional tag replacement, and a full update. The
 * full update resolves the picking process, allocation process and facility either by name or by
 * id. Both UpdateAsync overloads go through ProcessUpdateAsync, which wraps its input in
 * ParsedUpdateData so that one code path serves both payload shapes. Failures come back as ErrorOr
 * errors, and every check that can fail runs before any entity field is changed. Entities are
 * tracked by the shared ManagerContext, so each method's SaveChangesAsync persists the assignments
 * made earlier in that same call.
 */
using System.Diagnostics.CodeAnalysis;
using ErrorOr;
using Mediator;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services.Patching;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTickets.Core;
using CYNOTIA.Mgr.Services.PickTickets.Update.Models;
using CYNOTIA.Mgr.Services.Tags;

namespace CYNOTIA.Mgr.Services.PickTickets.Update;

public partial class PickTicketUpdateService : PickTicketServiceBase, IPickTicketUpdateService
{
    /// <summary>
    /// Used by PatchAsync and ProcessUpdateAsync to replace a ticket's attached tags; every other
    /// dependency is handed to the base class.
    /// </summary>
    readonly ITagService _tagService;

    public PickTicketUpdateService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IInventoryService inventoryService,
        IPickTicketLineService pickTicketLineService,
        IOrderLineCapacityService orderLineCapacityService,
        IPublisher publisher,
        ITagService tagService
    ) : base(db, appSettingsService, inventoryService, pickTicketLineService, orderLineCapacityService, publisher)
    {
        _tagService = tagService;
    }

    /// <summary>
    /// Copies Sequence, Notes and the five custom fields from the order onto the pick ticket and
    /// sets pickingProcessId as given, so a null argument clears the ticket's picking process. The
    /// id is assigned without the existence lookup that UpdatePickingProcessAsync performs.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateMetadataAsync(UpdatePickTicketMetadata data, string updatedBy, Guid? pickingProcessId)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by cannot be blank.");
        }

        // The order is only read, so it is loaded without tracking; the pick ticket below is
        // tracked so that SaveChangesAsync writes its new values.
        var order = await _db.Orders.AsNoTracking().FirstOrDefaultAsync(o => o.Id == data.OrderId).ConfigureAwait(false);
        if (order == null) 
        {
            return Error.NotFound("General.NotFound", "Can't find order when updating pick ticket.");
        }
        
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(o => o.Id == data.PickTicketId).ConfigureAwait(false);
        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        var now = DateTime.UtcNow;
        
        pickTicket.Sequence = order.Sequence;

        pickTicket.Notes = order.Notes;

        pickTicket.CustomField1 = order.CustomField1;
        pickTicket.CustomField2 = order.CustomField2;
        pickTicket.CustomField3 = order.CustomField3;
        pickTicket.CustomField4 = order.CustomField4;
        pickTicket.CustomField5 = order.CustomField5;

        pickTicket.PickingProcessId = pickingProcessId;
        
        pickTicket.UpdatedBy = updatedBy;
        pickTicket.UpdatedDateTime = now;
        
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return new();
    }

    /// <summary>
    /// This query only turns the number into an id; ProcessUpdateAsync loads the ticket again with
    /// the related data it needs.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(string pickTicketNumber, UpdatePickTicketWithNames data, UpdatePickTicketConfig config, string updatedBy)
    {
        var pickTicket = await  _db.PickTickets.FirstOrDefaultAsync(pt => pt.PickTicketNumber == pickTicketNumber).ConfigureAwait(false);
        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Could not find pick ticket " + pickTicketNumber);
        }
        
        return await ProcessUpdateAsync(pickTicket.Id, data, config, updatedBy).ConfigureAwait(false);
    }

    /// <summary>
    /// A missing ticket is reported by ProcessUpdateAsync, not here.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdateAsync(
        Guid pickTicketId,
        UpdatePickTicketWithIds data, UpdatePickTicketConfig config, string updatedBy
    )
    {
        return await ProcessUpdateAsync(pickTicketId, data, config, updatedBy).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike ProcessUpdateAsync, this assigns the process without looking at BatchId, and the
    /// process must exist.
    /// </summary>
    public async Task<ErrorOr<Success>> UpdatePickingProcessAsync(Guid pickTicketId, Guid pickingProcessId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by cannot be blank.");
        }
        
        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(pt => pt.Id == pickTicketId).ConfigureAwait(false);
        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Can't find pick ticket.");
        }

        // Only the id of the result is used, so tracking is not needed.
        var pickingProcessExists = await _db.PickingProcesses.AsNoTracking().FirstOrDefaultAsync(pp => pp.Id == pickingProcessId).ConfigureAwait(false);
        if (pickingProcessExists == null)
        {
            return Error.NotFound("General.NotFound", "Could not find picking process.");
        }
        
        pickTicket.PickingProcessId = pickingProcessExists.Id;
        pickTicket.UpdatedBy = updatedBy;
        pickTicket.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return new();
    }

    /// <summary>
    /// providedFields names the properties of data that the caller actually sent; only those are
    /// copied, and an empty set is rejected before any database access.
    /// </summary>
    public async Task<ErrorOr<Success>> PatchAsync(string pickTicketNumber, PatchPickTicket data, HashSet<string> providedFields)
    {
        if (providedFields.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one property must be provided to apply patch operation.");
        }

        var pickTicket = await _db.PickTickets.FirstOrDefaultAsync(pt => pt.PickTicketNumber == pickTicketNumber).ConfigureAwait(false);
        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", $"Could not find pick ticket '{pickTicketNumber}'.");
        }

        // On success, the value is a flag saying whether any property changed, and it decides
        // below whether to save.
        var patchResult = PatchApplier.Apply(data, pickTicket, providedFields);
        if (patchResult.IsError)
        {
            return patchResult.Errors;
        }

        var tagsChanged = false;
        if (providedFields.Contains(nameof(PatchPickTicket.Tags))) 
        {
            // The ticket was loaded without its Tags, so the collection is loaded explicitly
            // before replacement; the tag changes are attributed to the fixed name "API".
            await _db.Entry(pickTicket).Collection(pt => pt.Tags).LoadAsync().ConfigureAwait(false);
            await _tagService.ReplaceAttachedTagsAsync(pickTicket.Tags, data.Tags, "API").ConfigureAwait(false);
            tagsChanged = true;
        }

        // A patch whose values match the stored ones, with no Tags field, writes nothing.
        // UpdatedBy and UpdatedDateTime are not touched by a patch.
        if (patchResult.Value || tagsChanged) 
        {
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return new();
    }

    /// <summary>
    /// Order of steps: check updatedBy, parse the payload, load the ticket, resolve the three
    /// references, check for a batch conflict, validate the lines if they are being replaced,
    /// assign the fields, replace the tags, save, replace the lines, then publish. Returning early
    /// at any step before the save leaves the ticket unchanged.
    /// </summary>
    async Task<ErrorOr<Success>> ProcessUpdateAsync(Guid pickTicketId, UpdatePickTicketBase data, UpdatePickTicketConfig config, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Updated by cannot be blank.");
        }
        
        // Fails when data is null or is neither of the two concrete payload types.
        var updateData = ParsedUpdateData.New(data);
        if (updateData.IsError) return updateData.Errors;

        // Lines with their picks and consolidation lines are loaded for line validation and
        // replacement, and Tags for ReplaceAttachedTagsAsync.
        var pickTicket = await _db.PickTickets
            .Include(pt => pt.Order)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.Picks)
            .Include(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.ConsolidationLines)
            .Include(pt => pt.Tags)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId).ConfigureAwait(false);
        
        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Pick ticket not found for update.");
        }
        
        // A blank name or a null id leaves this null, and the assignment below then clears the
        // ticket's picking process. For example, a named payload with PickingProcess "" removes
        // the current process.
        Guid? pickingProcessId = null;
        if (updateData.Value.IsNamedData) 
        {
            if (!string.IsNullOrWhiteSpace(updateData.Value.DataWithNames.PickingProcess)) 
            {
                // Casting to Guid? makes a missing name yield null rather than Guid.Empty. If
                // several processes share the name, the first row returned is used.
                pickingProcessId = await _db.PickingProcesses
                    .Where(pp => pp.Name == updateData.Value.DataWithNames.PickingProcess)
                    .Select(pp => (Guid?)pp.Id)
                    .FirstOrDefaultAsync().ConfigureAwait(false);
                
                if (pickingProcessId == null)
                {
                    return Error.NotFound("General.NotFound", $"Could not find picking process '{updateData.Value.DataWithNames.PickingProcess}'.");
                }    
            }
        }
        else 
        {
            if (updateData.Value.DataWithIds.PickingProcessId != null)
            {
                if (!await _db.PickingProcesses.AnyAsync(pp => pp.Id == updateData.Value.DataWithIds.PickingProcessId.Value).ConfigureAwait(false))
                {
                    return Error.NotFound("General.NotFound", $"Could not find picking process with id '{updateData.Value.DataWithIds.PickingProcessId}'.");
                }
                pickingProcessId = updateData.Value.DataWithIds.PickingProcessId.Value;
            }
        }

        // Any change of picking process, including clearing it, is refused while the ticket is on
        // a batch. For a batched ticket with process X, a payload naming X passes; a payload
        // leaving the process blank fails.
        if (pickingProcessId != pickTicket.PickingProcessId && pickTicket.BatchId != null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {pickTicket.PickTicketNumber} is on a batch.");
        }
        
        // Resolved by the same rules as the picking process: a blank name or null id clears it,
        // and an unknown name or id is an error. No batch check applies here.
        Guid? allocationProcessId = null;
        if (updateData.Value.IsNamedData)
        {
            if (!string.IsNullOrWhiteSpace(updateData.Value.DataWithNames.AllocationProcess))
            {
                allocationProcessId = await _db.AllocationProcesses
                    .Where(ap => ap.Name == updateData.Value.DataWithNames.AllocationProcess)
                    .Select(ap => (Guid?)ap.Id)
                    .FirstOrDefaultAsync().ConfigureAwait(false);
                
                if (allocationProcessId == null)
                {
                    return Error.NotFound("General.NotFound", $"Could not find allocation process '{updateData.Value.DataWithNames.AllocationProcess}'.");
                }    
            }
        }
        else
        {
            if (updateData.Value.DataWithIds.AllocationProcessId != null)
            {
                if (!await _db.AllocationProcesses.AnyAsync(ap => ap.Id == updateData.Value.DataWithIds.AllocationProcessId.Value).ConfigureAwait(false))
                {
                    return Error.NotFound("General.NotFound", $"Could not find allocation process with id '{updateData.Value.DataWithIds.AllocationProcessId}'.");
                }
                allocationProcessId = updateData.Value.DataWithIds.AllocationProcessId.Value;
            }
        }
        
        // Same resolution rules again; a blank value clears the ticket's facility.
        Guid? facilityId = null;
        if (updateData.Value.IsNamedData)
        {
            if (!string.IsNullOrWhiteSpace(updateData.Value.DataWithNames.Facility))
            {
                facilityId = await _db.Facilities
                    .Where(f => f.Name == updateData.Value.DataWithNames.Facility)
                    .Select(f => (Guid?)f.Id)
                    .FirstOrDefaultAsync().ConfigureAwait(false);
                
                if (facilityId == null)
                {
                    return Error.NotFound("General.NotFound", $"Could not find facility '{updateData.Value.DataWithNames.Facility}'.");
                }    
            }
        }
        else
        {
            if (updateData.Value.DataWithIds.FacilityId != null)
            {
                if (!await _db.Facilities.AnyAsync(f => f.Id == updateData.Value.DataWithIds.FacilityId.Value).ConfigureAwait(false))
                {
                    return Error.NotFound("General.NotFound", $"Could not find facility with id '{updateData.Value.DataWithIds.FacilityId}'.");
                }
                facilityId = updateData.Value.DataWithIds.FacilityId.Value;
            }
        }

        #region Validations
        // The two branches differ only in the line payload type. Validation runs before any field
        // is assigned, so invalid lines leave the ticket untouched.
        if (config.ReplaceLines) 
        {
            if (updateData.Value.IsNamedData)
            {
                var dataLines = updateData.Value.DataWithNames.PickTicketLines;
                var validateResult = await ValidateLinesDataAsync(pickTicket, dataLines);
                if (validateResult.IsError) 
                {
                    return validateResult.Errors;
                }
            }
            else 
            {
                var dataLines = updateData.Value.DataWithIds.PickTicketLines;
                var validateResult = await ValidateLinesDataAsync(pickTicket, dataLines);
                if (validateResult.IsError) 
                {
                    return validateResult.Errors;
                }
            }
        }
        #endregion
        
        // These assignments are unconditional, so a payload with null Notes clears the stored
        // notes.
        pickTicket.PickingProcessId = pickingProcessId;
        pickTicket.AllocationProcessId = allocationProcessId;
        pickTicket.FacilityId = facilityId;
        pickTicket.Notes = data.Notes;
        pickTicket.UpdatedBy = updatedBy;
        pickTicket.UpdatedDateTime = DateTime.UtcNow;

        // A supplied consolidation id takes precedence over DetachFromConsolidation; when neither
        // is set, the existing consolidation link is kept.
        if (data.PickTicketConsolidationId != null) 
        {
            pickTicket.PickTicketConsolidationId = data.PickTicketConsolidationId;
        }
        else if (data.DetachFromConsolidation)
        {
            pickTicket.PickTicketConsolidationId = null;
        }

        // Tags are replaced before the save, so they are written together with the field changes,
        // with updatedBy recorded as the actor.
        await _tagService.ReplaceAttachedTagsAsync(pickTicket.Tags, data.Tags, updatedBy).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Lines are replaced only after the ticket's own changes are saved. ToList passes a
        // snapshot of the currently loaded lines as the existing set.
        if (config.ReplaceLines)
        {
            if (updateData.Value.IsNamedData)
            {
                await UpdatePickTicketLinesAsync(pickTicket.Id, pickTicket.OrderId, pickTicket.PickTicketLines.ToList(), updateData.Value.DataWithNames.PickTicketLines);
            }
            else 
            {
                await UpdatePickTicketLinesAsync(pickTicket.Id, pickTicket.OrderId, pickTicket.PickTicketLines.ToList(), updateData.Value.DataWithIds.PickTicketLines);
            }
        }

        // Published last, after the saves and any line replacement, with the ticket's current
        // batch id.
        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicket.Id, pickTicket.OrderId, pickTicket.BatchId)).ConfigureAwait(false);
        
        return new();
    }

    /// <summary>
    /// Holds one of the two payload shapes. IsNamedData says which property holds the payload, and
    /// the attributes let the compiler treat that property as non-null after the flag is checked.
    /// </summary>
    class ParsedUpdateData
    {
        [MemberNotNullWhen(true, nameof(DataWithNames))]
        [MemberNotNullWhen(false, nameof(DataWithIds))]
        public bool IsNamedData { get; }
        public UpdatePickTicketWithNames DataWithNames { get; }
        public UpdatePickTicketWithIds DataWithIds { get; }
        ParsedUpdateData() { }
        public ParsedUpdateData(UpdatePickTicketWithNames data) 
        {
            IsNamedData = true;
            DataWithNames = data;
            // The null-forgiving assignment is safe only because callers read DataWithIds when
            // IsNamedData is false.
            DataWithIds = null!;
        }
        public ParsedUpdateData(UpdatePickTicketWithIds data) 
        {
            IsNamedData = false;
            DataWithNames = null!;
            DataWithIds = data;
        }
        /// <summary>
        /// Tries the named shape first, then the id shape. A null argument fails both casts and
        /// ends at the validation error.
        /// </summary>
        public static ErrorOr<ParsedUpdateData> New(UpdatePickTicketBase data) 
        {
            {
                var dt = data as UpdatePickTicketWithNames;
                if (dt != null) {
                    return new ParsedUpdateData(dt);
                }
            }
            {
                var dt = data as UpdatePickTicketWithIds;
                if (dt != null) {
                    return new ParsedUpdateData(dt);
                }
            }
            return Error.Validation("General.Validation", "Invalid object type for order updating.");
        }
    }
}
