using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

namespace CYNOTIA.Mgr.Services.PickTicketLines;

public partial class PickTicketLineService : IPickTicketLineService
{
    public async Task<ErrorOr<Success>> ResetPicksAsync(Guid pickTicketLineId, string updatedBy)
    {
        // Blank or whitespace-only users are refused before any database work. The value is
        // written to the history log as the acting user.
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation(description: "User associated with the operation can't be blank.");
        }

        var pickTicketLine = await _db.PickTicketLines
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => ((FulfillableConsolidationLine)cl).Packs)
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => ((AssemblyConsolidationLine)cl).Consumptions)
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => cl.Consolidation)
                                      .Include(ptl => ptl.Picks)
                                      .Include(ptl => ptl.ShortsPerformed)
                                      .Include(ptl => ptl.ItemMaster)
                                      .Include(ptl => ptl.PickTicket).ThenInclude(pt => pt.Batch)
                                      .FirstOrDefaultAsync(o => o.Id == pickTicketLineId)
                                      .ConfigureAwait(false);

        if (pickTicketLine == null)
        {
            return Error.NotFound(description: "Could not find pick ticket line.");
        }

        // These flags are read from the Include chains above. Without the Packs and Consumptions
        // includes the counts would read zero and the guards would let a packed or assembling line
        // through.
        var hasPackActive           = pickTicketLine.ConsolidationLines.OfType<FulfillableConsolidationLine>().Any(l => l.PackActive);
        var hasPacks                = pickTicketLine.ConsolidationLines.OfType<FulfillableConsolidationLine>().Any(l => l.Packs.Count > 0);
        var hasAssemblyConsumptions = pickTicketLine.ConsolidationLines.OfType<AssemblyConsolidationLine>().Any(l => l.Consumptions.Count > 0);

        // The guards run in this order, so the caller gets only the first reason that applies.
        // None of them changes state.
        if (pickTicketLine.PickActive)
        {
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because it is active on a device.");
        }

        if (hasPackActive)
        {
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because its related consolidation line is pack active on a device.");
        }

        if (hasPacks)
        {
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because its related consolidation line has packs against it.");
        }

        if (hasAssemblyConsumptions)
        {
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because its related consolidation line has started assembly.");
        }

        // A shorted line with no picks can still be reset, because its shorts have to be restored.
        // Any other line with no picks has nothing to reset.
        if (pickTicketLine.Picks.Count == 0 && pickTicketLine.PickStatus != PickStatus.PickedWithShortPicks)
        {
            return Error.Validation(description: $"Cannot reset picks for line {pickTicketLine.LineNumber} because there are no picks.");
        }

        // Captured before the consolidation lines are removed below, so the consolidation's
        // state-change event can still be published after saving. Only the first line's
        // consolidation is announced.
        var consolidation = pickTicketLine.ConsolidationLines.FirstOrDefault()?.Consolidation;

        pickTicketLine.PickStatus      = PickStatus.NotPicked;
        pickTicketLine.PickedBy        = null;
        pickTicketLine.PickingStartedUtc  = null;
        pickTicketLine.PickingCompletedUtc = null;
        pickTicketLine.CurrentCartId   = null;
        pickTicketLine.PreviousCartId  = null;
        // Shorted quantities go back onto the line before the short records are deleted. For
        // example, a line of 10 with shorts of 3 and 2 returns to 15. The history entry below logs
        // this restored quantity.
        pickTicketLine.Quantity       += pickTicketLine.ShortsPerformed.Sum(sp => sp.ShortedQuantity);
        _db.Picks.RemoveRange(pickTicketLine.Picks);
        // The consolidation lines are deleted along with the picks and shorts, which detaches the
        // line from its consolidation.
        _db.PickTicketConsolidationLines.RemoveRange(pickTicketLine.ConsolidationLines);
        _db.PickTicketLineShortsPerformed.RemoveRange(pickTicketLine.ShortsPerformed);

        var now = DateTime.UtcNow;
        // The same timestamp is used for DateTime1 and RecordDateTime, so both fields of the entry
        // match.
        _db.HistoryLogs.Add(new()
                            {
                                Type         = HistoryLogRecordType.ResetPicks,
                                OrderNumber  = pickTicketLine.PickTicket.PickTicketNumber,
                                Batch        = pickTicketLine.PickTicket.Batch?.Name,
                                ItemNumber   = pickTicketLine.ItemMaster.ItemNumber,
                                ItemDescription = pickTicketLine.ItemMaster.ItemDescription,
                                Qty1         = pickTicketLine.Quantity.ToString(),
                                Notes        = $"Line {pickTicketLine.LineNumber}",
                                DateTime1    = now,
                                RecordDateTime = now,
                                CustomField1 = pickTicketLine.PickTicket.CustomField1,
                                CustomField2 = pickTicketLine.PickTicket.CustomField2,
                                CustomField3 = pickTicketLine.PickTicket.CustomField3,
                                CustomField4 = pickTicketLine.PickTicket.CustomField4,
                                CustomField5 = pickTicketLine.PickTicket.CustomField5?.ToString(),
                                User         = updatedBy
                            });

        // Every change above is persisted in this single save. The events are published only after
        // it succeeds, so handlers see the reset state.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicketLine.PickTicketId, pickTicketLine.PickTicket.OrderId, pickTicketLine.PickTicket.BatchId))
                        .ConfigureAwait(false);

        if (consolidation is not null)
        {
            await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(consolidation.Id, consolidation.Type))
                            .ConfigureAwait(false);
        }

        return Result.Success;
    }

#if ASSEMBLY_PICK_GENERATION
    // pickTicketLineId expected to be an actual assembly parent pick ticket line
    public async Task<ErrorOr<Success>> GeneratePicksAsync(int locationId, Guid pickTicketLineId, bool allocateOrder, string updatedBy)
    {
        // The check returns every validation error it collects, not just the first one.
        var result = Validator.IsNotEmpty(updatedBy);

        if (result.IsError)
        {
            return result.Errors;
        }

        var location = await _db.Locations.Where(o => o.Id == locationId)
                                .FirstOrDefaultAsync()
                                .ConfigureAwait(false);

        if (location == null)
        {
            return Error.Validation(description: $"Location {locationId} could not be found.");
        }

        // ReSharper disable AccessToModifiedClosure
        var pickTicketLine = await _db.PickTicketLines
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => ((AssemblyConsolidationLine)cl).PackagingTypePallet!.SizeUnitOfMeasure)
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => ((AssemblyConsolidationLine)cl).DesiredPalletTypeWmsWorkType)
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => ((AssemblyConsolidationLine)cl).AssemblyItemMaster.AssemblyComponents!)
                                      .ThenInclude(ac => ac.ComponentItemMaster.Attributes)
                                      .Include(ptl => ptl.ConsolidationLines)
                                      .ThenInclude(cl => ((AssemblyConsolidationLine)cl).AssemblyItemMaster.AssemblyComponents!)
                                      .ThenInclude(ac => ac.ComponentItemMaster.PackagingType!.SizeUnitOfMeasure)
                                      .Include(ptl => ptl.Picks)
                                      .Include(ptl => ptl.ShortsPerformed
                                                         .Where(sp => !sp.ConsumedByPick))
                                      .Include(ptl => ptl.ItemMaster.PackagingType!.SizeUnitOfMeasure)
                                      .Include(ptl => ptl.ItemMaster.Prefix)
                                      .Include(ptl => ptl.ItemMaster.Attributes)
                                      .Include(ptl => ptl.PickTicket.Order!.CarrierMoveLinks.Where(cml => !cml.CarrierMove.IsDeleted))
                                      .Include(ptl => ptl.PickTicket.Batch!.CarrierMoveLinks.Where(cml => !cml.CarrierMove.IsDeleted))
                                      .FirstOrDefaultAsync(o => o.Id == pickTicketLineId)
                                      .ConfigureAwait(false);
        // ReSharper restore AccessToModifiedClosure

        if (pickTicketLine == null)
        {
            return Error.NotFound(description: "Could not find pick ticket line.");
        }

        // A line already initiated is refused, so its picks are not generated a second time.
        if (pickTicketLine.PickStatus == PickStatus.Initiated)
        {
            return Error.Validation(description: $"Pick ticket line {pickTicketLine.LineNumber} has already been initiated.");
        }

        if (pickTicketLine.PickActive)
        {
            return Error.Validation(description: $"Another person is picking line {pickTicketLine.LineNumber}.");
        }

        // B2B tickets return success without generating picks or publishing any events.
        if (pickTicketLine.PickTicket.Type == PickTicketType.B2B)
        {
            return default;
        }

        // should only be one of these but we'll seek them all out
        var consolidationLines = pickTicketLine.ConsolidationLines.OfType<AssemblyConsolidationLine>().ToList();

        var errorOrSuccess = await GeneratePicksFromConsolidationLinesAsync(pickTicketLine,
                                                                            consolidationLines,
                                                                            location,
                                                                            allocateOrder,
                                                                            updatedBy)
           .ConfigureAwait(false);

        // Only the first error is returned. Events are published only when generation succeeds.
        if (errorOrSuccess.IsError)
        {
            return errorOrSuccess.FirstError;
        }

        await _publisher.Publish(new PickTicketStateChangedEvent(pickTicketLine.PickTicketId, pickTicketLine.PickTicket.OrderId, pickTicketLine.PickTicket.BatchId))
                        .ConfigureAwait(false);

        // The consolidation event fires only when the line has exactly one consolidation line with
        // a loaded consolidation. SingleOrDefault throws if the line has more than one
        // consolidation line.
        if (pickTicketLine.ConsolidationLines.SingleOrDefault() is PickTicketConsolidationLine cl &&
            cl.Consolidation is PickTicketConsolidation consolidation)
        {
            await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(consolidation.Id, consolidation.Type))
                            .ConfigureAwait(false);
        }

        return default;
    }
#endif
}
