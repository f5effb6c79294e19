/*
 * Loads the lines of one consolidation for packing on one device and returns the ones still open.
 * It resolves the consolidation id, rejects a held consolidation, and loads the lines (narrowed to
 * one cart when a CartId is given). It then claims the consolidation's unpacked lines for the
 * device, clears that device's pack locks on other consolidations, and maps each line to a
 * response row that carries some consolidation-wide figures. Settings may then trigger station
 * printing, and an incomplete pack may get its first shipping package. Each error return made
 * after the claim calls ReleaseDevicePackActiveAsync so the lines are not left locked to the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.PrintJobs.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using ItemMaster = CYNOTIA.Mgr.Dom.Entities.ItemMaster;
using LinqKit;

using ErrorOr;

namespace CYNOTIA.Mgr.Services.Packing;

public partial class PackingService : IPackingService
{
    /// <summary>
    /// Returns either the response or the errors from whichever step failed. Errors from the checks
    /// before the claim leave no lock behind.
    /// </summary>
    public async Task<ErrorOr<PackingConsolidationLinesResponse>> GetFulfillableLinesByConsolidationCartPairAsync(GetPackingConsolidationLinesRequest data)
    {
        // Any error from resolving the consolidation is passed straight back, before any lines are
        // read.
        var consolidationResult = await ResolveConsolidationIdAsync(data).ConfigureAwait(false);

        if (consolidationResult.IsError)
        {
            return consolidationResult.Errors;
        }

        var consolidationId = consolidationResult.Value;

        // The hold check runs before the lines are loaded or claimed, so a held consolidation is
        // never locked to the device.
        var consolidationNotOnHoldCheck = await ConsolidationNotOnHoldCheckAsync(consolidationId).ConfigureAwait(false);
        if (consolidationNotOnHoldCheck.IsError)
        {
            return consolidationNotOnHoldCheck.Errors;
        }

        // Each Include feeds a field of the response rows below. AsNoTracking suits this data
        // because the later writes use ExecuteUpdateAsync, which does not touch these loaded
        // objects; the loaded lines keep the DeviceId and PackActive values they had before the
        // claim.
        var linesQuery = _db.FulfillableConsolidationLines
            .AsNoTracking()
            .Include(l => l.ItemMaster).ThenInclude(im => im.ItemAliases)
            .Include(l => l.ItemMaster).ThenInclude(im => im.ItemMetadataList)
            .Include(x => x.CurrentCart)
            .Include(x => x.Packs)
            .Include(x => x.ShippingPackageItems)
            .Include(x => x.Short)
            .Where(l => l.ConsolidationId == consolidationId);


        // Matches lines on the cart now as well as lines that were moved off it.
        if (data.CartId != null)
        {
            linesQuery = linesQuery.Where(l => l.CurrentCartId == data.CartId || l.PreviousCartId == data.CartId);
        }

        // AsSplitQuery loads each included collection in its own SQL query, so the several
        // collection includes do not multiply into one wide joined result.
        var lines = await linesQuery.AsSplitQuery()
            .ToListAsync()
            .ConfigureAwait(false);


        // With no matching lines the method returns early, before the device check and the claim,
        // so nothing is locked.
        if (lines.Count == 0)
        {
            return new PackingConsolidationLinesResponse
            {
                ConsolidationId = consolidationId,
                Lines = []
            };
        }

        // ShipmentDetailsId puts Complete fulfillments last, then takes the lowest
        // FulfillmentNumber. PrintJobCount counts only print jobs that have at least one
        // PrintMessage, across order documents and shipping package documents, and is the same for
        // every line.
        var consolidationInfo = await _db.FulfillableConsolidations.AsNoTracking()
            .Where(c => c.Id == consolidationId)
            .Select(c => new
            {
                c.PickTicketConsolidationNumber,
                ShipmentDetailsId = c.OrderFulfillments
                    .Where(of => of.ShipmentDetailsId != null)
                    .OrderBy(of => of.Status == OrderFulfillmentStatus.Complete)
                    .ThenBy(of => of.FulfillmentNumber)
                    .Select(of => of.ShipmentDetailsId)
                    .FirstOrDefault(),
                ShippingPackageCount = c.OrderFulfillments.Sum(of => of.ShippingPackages.Count),
                PrintJobCount = c.OrderFulfillments.Sum(of =>
                    of.Documents.Sum(d => d.PrintJobs.Count(pj =>
                        _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))
                    + of.ShippingPackages.Sum(sp =>
                        sp.Documents.Sum(d => d.PrintJobs.Count(pj =>
                            _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))))
            })
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        // Lines exist for this id, so a missing row here is reported as NotFound rather than an
        // empty result.
        if (consolidationInfo == null)
        {
            return Error.NotFound("General.NotFound", "Could not find consolidation.");
        }

        // Check if any of the fulfillable lines are already active on another device
        if (lines.Any(x => x.PackActive && x.DeviceId != data.DeviceId))
        {
            // A line active on this same device passes, so the same device can reopen the
            // consolidation. The check only sees the loaded lines, so with a CartId it covers just
            // that cart's lines, while the claim applies to every unpacked line of the
            // consolidation.
            return Error.Conflict("General.Conflict", "Consolidation is already being packed on another device.");
        }

        // Claim the open lines for this device: DeviceId and PackActive (the lock is read by DeviceId)
        await _db.FulfillableConsolidationLines
            .Where(l => l.ConsolidationId == consolidationId && l.PackStatus != PackStatus.Packed
                                                             && l.PackStatus != PackStatus.PackedWithShortPacks)
            .ExecuteUpdateAsync(
                x => x.SetProperty(l => l.DeviceId, data.DeviceId).SetProperty(
                    l => l.PackActive, true),
                CancellationToken.None)
            .ConfigureAwait(false);


        // Runs after the claim, and the ConsolidationId filter keeps the new claim. The result is
        // that the device holds active pack lines in this consolidation only.
        await _db.FulfillableConsolidationLines
            .Where(l => l.DeviceId == data.DeviceId && l.PackActive && l.ConsolidationId != consolidationId)
            .ExecuteUpdateAsync(x => x.SetProperty(l => l.PackActive, l => false))
            .ConfigureAwait(false);

        // Called with only the device id, after the pack locks are settled.
        await ReleaseDevicePickActiveAsync(data.DeviceId).ConfigureAwait(false);

        var consolidationLines = new List<PackingConsolidationLine>();
        foreach (var line in lines)
        {
            // Packed quantity is the total of all pack records for the line.
            var linePackedQty = line.Packs.Sum(p => p.Quantity);
            // Quantity is what remains after shorts, floored at zero: 10 picked with 3 shorted
            // gives 7, and with 12 shorted gives 0. PickedQuantity, TotalWeight and TotalCube use
            // the full line quantity. An alias's Quantity comes from the first metadata row for
            // that alias, with 0 read as 1; an alias with no metadata row gets 0.
            consolidationLines.Add(new()
            {
                Id = line.Id,
                ConsolidationLineId = line.Id,
                ConsolidationId = consolidationId,
                ConsolidationNumber = consolidationInfo.PickTicketConsolidationNumber,
                LineNumber = line.LineNumber,
                Quantity = Math.Max(0, line.Quantity - (line.Short?.ShortedQuantity ?? 0)),
                PickedQuantity = line.Quantity,
                PackedQuantity = linePackedQty,
                ShortedQuantity = line.Short?.ShortedQuantity ?? 0,
                OrderLineNotes = line.Notes ?? null,
                ItemId = line.ItemMasterId,
                ItemNumber = line.ItemMaster.ItemNumber,
                ItemDescription = line.ItemMaster.ItemDescription ?? string.Empty,
                ItemImageUrl = line.ItemMaster.ImageUrl ?? string.Empty,
                ItemRequiresLot = line.ItemMaster.RequireLotNumber,
                ItemRequiresSerial = line.ItemMaster.RequireSerialNumber,
                CartLabel = line.CurrentCart?.Label ?? string.Empty,
                CartCompartment = string.Empty,

                HasOverflow = line.HasOverflow,
                TotalWeight = line.Quantity * line.ItemMaster.ItemWeight,
                TotalCube = line.Quantity * line.ItemMaster.ItemCube,
                ShipmentDetailsId = consolidationInfo.ShipmentDetailsId,

                PrintDocsCount = consolidationInfo.PrintJobCount,
                ShippingPackageCount = consolidationInfo.ShippingPackageCount,
                PackStatus = (int)line.PackStatus,
                Status = (int)line.PackStatus,

                ItemAliases = line.ItemMaster.ItemAliases.Select(ia => new FlatItemAlias
                {
                    Id = ia.Id,
                    ItemId = line.ItemMasterId,
                    Description = string.Empty,
                    Value = ia.Value,
                    Quantity = line.ItemMaster.ItemMetadataList.Where(m => m.ItemAliasId == ia.Id)
                        .Select(iml => iml.Quantity == 0 ? 1 : iml.Quantity).FirstOrDefault()
                }).ToList()
            });
        }

        // From this point the lines are claimed, so a settings error has to release them before
        // returning.
        var settingsResult = await GetPackingSettingsAsync(data.UserId).ConfigureAwait(false);
        if (settingsResult.IsError)
        {
            await ReleaseDevicePackActiveAsync(consolidationId, data.DeviceId).ConfigureAwait(false);
            return settingsResult.Errors;
        }

        // Printing needs auto print on, the BoxAdd trigger, and a trigger supplied in the
        // request.
        if (settingsResult.Value.EnableAutoPrint && settingsResult.Value.AutoPrintTrigger == PackingAutoPrintTrigger.BoxAdd &&
            data.PrintToStationTrigger != null)
        {
            // The outcome of this call is not checked, so the method carries on whether or not
            // printing happens.
            await TriggerPrintAtStationForConsolidationAsync(
                consolidationId, data.DeviceId, data.PrintToStationTrigger).ConfigureAwait(false);
        }

        // Packed and PackedWithShortPacks lines are dropped from the response. The rest are ordered by
        // largest remaining quantity first.
        var incompleteLines = consolidationLines
            .Where(ol => ol.PackStatus != (int)PackStatus.Packed && ol.PackStatus != (int)PackStatus.PackedWithShortPacks).ToList();
        // Sorted by remaining quantity, largest first: remaining quantities of 7, 0 and 4 come out
        // as 7, 4, 0.
        var lineCarts = incompleteLines
            .OrderByDescending(line => line.Quantity)
            .ToList();

        // check if the pack is still incomplete
        var totalQty = lineCarts.Sum(ol => ol.Quantity);
        // Both totals cover only the open lines. Quantity is already net of shorts, while
        // PackedQuantity totals the pack records.
        var packedQty = lineCarts.Sum(ol => ol.PackedQuantity);
        // Open lines with remaining 7 and 4 and 4 packed give 11 against 4, so the pack is
        // incomplete. A total of 0, such as when every open line is fully shorted, skips package
        // creation.
        if (totalQty > 0 && packedQty != totalQty)
        {
            // Missing app settings end the call with a failure, after releasing the claim.
            var processSetting = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (processSetting == null)
            {
                await ReleaseDevicePackActiveAsync(consolidationId, data.DeviceId).ConfigureAwait(false);
                return Error.Failure("General.Failure", "Failed to retrieve App Settings.");
            }
            // A shipping package is created only when this setting is on and the consolidation has
            // none yet.
            if (processSetting.CreateShippingLPN)
            {
                //check if consolidation has shipping package
                var shippingPackage = await GetAllShippingPackagesForConsolidationInternalAsync(consolidationId).ConfigureAwait(false);

                if (shippingPackage.Count == 0)
                {
                    var result = await ProcessCreateShippingPackageAsync(
                        consolidationId, data.DeviceId, null).ConfigureAwait(false);
                    // A failed creation releases the claim and returns the creation errors.
                    if (result.IsError)
                    {
                        await ReleaseDevicePackActiveAsync(consolidationId, data.DeviceId).ConfigureAwait(false);
                        return result.Errors;
                    }

                    // ShippingPackageCount was read before the package was created, so only the
                    // first row is bumped to show it; the other rows keep the earlier count.
                    if (lineCarts.Count > 0)
                    {
                        lineCarts[0].ShippingPackageCount += 1;
                    }
                }
            }
        }


        // Lines holds only the open lines in their sorted order; packed lines were dropped.
        return new PackingConsolidationLinesResponse
        {
            ConsolidationId = consolidationId,
            Lines = lineCarts
        };
    }
}
