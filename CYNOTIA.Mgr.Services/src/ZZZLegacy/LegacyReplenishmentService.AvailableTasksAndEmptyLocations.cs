/*
 * Serves two legacy replenishment queries from shared context, logger, mediator and request-cache
 * members of this partial class. GetAvailableReplenTasks filters open demand details by UoM and,
 * optionally, item and lot, then maps them to task rows ordered by date. GetEmptyPutawayLocations
 * resolves lot data, picks empty candidate locations in the configured facility, and narrows them
 * by the user's permissions and the item's allowed locations. It then drops committed locations,
 * may submit ADHOC putaway requests for locations blocked by held consolidations, and makes a
 * final pass against non-held consolidations before returning.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Domain;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Enums;
using CYNOTIA.Mgr.Services;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Interfaces;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

#pragma warning disable CS0618
#pragma warning disable IDE1006

[Obsolete("Use ReplenishmentService for the new (Facility-based, FulfillableConsolidationLine-driven) replenishment flow.")]
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// UoM is always matched. Item narrows by item id, and the lot filter applies only when that
    /// item is Lot-typed.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<LegacyAvailableReplenTask>>> GetAvailableReplenTasks(LegacyGetAvailableReplenTasksData data)
    {
        // Only demand lines in these five statuses are returned; any other status is excluded.
        var openStatuses = new[] { OrderStatus.New, OrderStatus.Committed, OrderStatus.InProgress,
                                    OrderStatus.PickedAll, OrderStatus.PickedPartial };

        var query = _mastersCYNOTIAContext.DemandDetails
            .Where(dd => openStatuses.Contains(dd.Status))
            .Where(dd => dd.UoM == data.UoM);

        // With no Item, demand lines for every item with the requested UoM are returned.
        if (data.Item != null)
            query = query.Where(dd => dd.ItemId == data.Item.Id);

        // Without an expiration date only the lot number is matched, so lines with any expiration
        // are accepted.
        if (data.Item?.Type == ItemType.Lot)
        {
            if (data.ExpirationAsDate != null)
                query = query.Where(dd => dd.LotNumber == data.LotNumber && dd.Expiration == data.ExpirationAsDate);
            else
                query = query.Where(dd => dd.LotNumber == data.LotNumber);
        }

        // Sorts ascending by RequestedDate, falling back to Placed when RequestedDate is null, so
        // the oldest demand comes first.
        var demands = await query
            .OrderBy(dd => dd.RequestedDate ?? dd.Placed)
            .ToListAsync();

        // The Select is deferred: each row is mapped when the caller enumerates it, and each
        // mapping runs its own ReplenishmentDomains lookup. DemandDate does not use the sort's
        // fallback: a line with RequestedDate null sorts by Placed but reports DemandDate 0.
        // LocationId is 0 when no domain exists for the item.
        var result = demands.Select(dd => new LegacyAvailableReplenTask
        {
            ID         = dd.Id,
            OrderId    = dd.OrderId,
            OrderItem  = dd.OrderItem,
            DemandDate = dd.RequestedDate ?? 0,
            FacilityId = dd.FacilityId,
            LocationId = _db.ReplenishmentDomains.FirstOrDefault(d => d.ItemId == dd.ItemId)?.Id ?? 0,
            Quantity   = dd.Required,
            PriorityId = dd.Priority,
            UoM        = dd.UoM
        });

        return ErrorOrFactory.From(result);
    }

    /// <summary>
    /// The result is empty, empty-location candidates minus committed and busy ones. Any failed
    /// step returns NotFound with a description that includes the lookup details.
    /// </summary>
    [Obsolete("Use GetReplenPutawaySuggestedLocation for ADHOC proposals.")]
    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetEmptyPutawayLocations(
        LegacyGetEmptyPutawayLocations data)
    {
        var logPrefix = $"{nameof(LegacyReplenishmentService)}.{nameof(GetEmptyPutawayLocations)}";
        // FirstAsync throws when AppSettings has no row; settings supplies FacilityId for location
        // filtering and DaysToExpire for the default expiration.
        var settings = await _mastersCYNOTIAContext.AppSettings.FirstAsync().ConfigureAwait(false);
        // A missing user is not rejected here but later, after the location queries.
        var user     = await _mastersCYNOTIAContext.Users.FindAsync(data.AsUserId).ConfigureAwait(false);
        _logger.LogInformation("{LogPrefix} -- starting.", logPrefix);

        // Both stay null when no Product is supplied.
        var (lotNumber, expirationDate) = (data.Product?.LotNumber, data.Product?.ExpirationDate);

        if (!string.IsNullOrEmpty(data.ItemNumber))
        {
            // Only the AsAbsolute form of the qualifier result is matched against
            // ItemMasters.ItemNumber.
            var matchedItemNumbers = WannaQualifier(data.ItemNumber);
            _logger.LogInformation("{LogPrefix} -- '{ItemNumber}' qualified '{Supported}' trying...",
                logPrefix, data.ItemNumber, matchedItemNumbers.Supported);

            var item = await _mastersCYNOTIAContext.ItemMasters
                .FirstOrDefaultAsync(i => i.ItemNumber == matchedItemNumbers.AsAbsolute).ConfigureAwait(false);

            // A missing item or a non-Lot item ends the call, so any item number that gets past
            // here names a Lot-typed item.
            if (item is not { Type: ItemType.Lot })
            {
                _logger.LogInformation("{LogPrefix} -- no Lot-typed item for '{ItemNumber}'.", logPrefix, data.ItemNumber);
                return Error.NotFound(description: $"no Lot-typed item for '{data.ItemNumber}'");
            }

            // When the requested UoM is the base UoM, the lot number is rewritten through
            // LotNumberFormat; for example a format "L{0}" with lot "123" gives "L123". Otherwise
            // the lot and expiration from Product stay as they are.
            if (item.BaseUoM == data.UoM)
            {
                (lotNumber, expirationDate) = (string.Format(item.LotNumberFormat, data.Product!.LotNumber), data.Product.ExpirationDate);
                _logger.LogInformation("{LogPrefix} -- using '{LotNumber}','{ExpirationDate:yyyy-MM-dd}'.",
                    logPrefix, lotNumber, expirationDate);
            }
            else
            {
                _logger.LogInformation("{LogPrefix} -- skipping lot for '{ItemNumber}'.", logPrefix, item.ItemNumber);
            }
        }

        // Still an unexecuted query; each use below issues its own database call.
        var to       = _mastersCYNOTIAContext.Locations;
        // This check is not limited to the facility: if any Bay location exists anywhere, only
        // empty Bays are considered, and the BFR/LPN list is used only when no Bay exists.
        var hasBays  = to.Any(l => l.LocationType == LocationType.Bay);
        // A location counts as empty only if none of its own items holds a positive quantity.
        var emptyTo  = to.Where(l => !l.LocationItems.Any(li => li.Quantity > 0));

        // Empty BFR or LPN locations in the settings facility, excluding "XFER" and any name that
        // compares at or after "ZZZZ".
        var locationWithoutBaysList = emptyTo
            .Where(l => l.LocationType == LocationType.BFR || l.LocationType == LocationType.LPN)
            .Where(l => l.FacilityId == settings.FacilityId)
            .Where(l => l.Name != "XFER" && string.Compare(l.Name, "ZZZZ") < 0)
            .Select(l => l.Id);

        var locationWithBaysList = to
            .Where(l => l.LocationType == LocationType.Bay && !l.LocationItems.Any(li => li.Quantity > 0))
            .Where(l => l.FacilityId == settings.FacilityId)
            .Select(l => l.Id);

        // Only one of the two id queries is executed.
        var emptyLocationIds = hasBays
            ? await locationWithBaysList.ToListAsync().ConfigureAwait(false)
            : await locationWithoutBaysList.ToListAsync().ConfigureAwait(false);

        // The id list is loaded first, and the ids are then matched back against
        // Locations.
        var emptyListLocations = to.Where(l => emptyLocationIds.Contains(l.Id));
        // The count covers every location with a positive quantity, in any facility and of any
        // type.
        _logger.LogInformation("{LogPrefix} -- bypassing {Count} busy locations.", logPrefix, to.Where(l => !emptyTo.Contains(l)).Count());

        // Placeholder text so the lookup message reads cleanly when values are missing.
        var (itemNumber, expirationDateStr) = (data.ItemNumber ?? "(null)", expirationDate?.ToString("yyyy-MM-dd") ?? "(null)");
        var lookupMessage = $"(Lookup item {itemNumber}, lot {lotNumber}, expire {expirationDateStr}, UoM {data.UoM})";

        if (user == null)
        {
            _logger.LogInformation("{LogPrefix} -- no user found.", logPrefix);
            return Error.NotFound(description: $"no user found (by {nameof(data.AsUserId)}, {data.AsUserId}) {lookupMessage}");
        }

        // Each granted permission among these five adds its location types, and the lists are
        // flattened. For example, IsReplenBfr plus IsMrp gives BFR, LPN, MRP, LPN; the duplicate
        // does not affect Contains. The throw cannot be reached, because the first Where admits
        // only these five keys.
        var allowedTypes = user.GetPermissions()
            .Where(permission => permission.Key is nameof(User.IsReplenBfr) or nameof(User.IsReplenPrime) or nameof(User.IsReplenReserve) or nameof(User.IsReceiving) or nameof(User.IsMrp))
            .Where(permission => permission.Value)
            .Select(permissionValue => permissionValue.Key switch
            {
                nameof(User.IsReplenBfr)     => (LocationType[])[LocationType.BFR, LocationType.LPN],
                nameof(User.IsReplenPrime)   => (LocationType[])[LocationType.Prime, LocationType.BFR, LocationType.LPN],
                nameof(User.IsReplenReserve) => (LocationType[])[LocationType.Reserve, LocationType.Prime, LocationType.BFR, LocationType.LPN],
                nameof(User.IsReceiving)     => (LocationType[])[LocationType.Receiving, LocationType.Reserve, LocationType.Prime, LocationType.BFR, LocationType.LPN],
                nameof(User.IsMrp)           => (LocationType[])[LocationType.MRP, LocationType.LPN],
                _ => throw new InvalidOperationException($"missing case for {permissionValue.Key}")
            }).SelectMany(types => types);

        // item2 is looked up by the qualified AsAbsolute form, as in the earlier lookup.
        var absoluteItemNumber = !string.IsNullOrEmpty(data.ItemNumber) ? WannaQualifier(data.ItemNumber).AsAbsolute : null;
        // Because of the earlier return, item2 is either null (no item number) or the same
        // Lot-typed item found above.
        var item2 = !string.IsNullOrEmpty(data.ItemNumber)
            ? await _mastersCYNOTIAContext.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == absoluteItemNumber).ConfigureAwait(false)
            : null;

        // An empty list, for example when the user holds none of the five permissions, ends with
        // NotFound.
        var filteredLocationsOrError = emptyListLocations.Where(l => allowedTypes.Contains(l.LocationType))?.ToList();
        if (filteredLocationsOrError is null or [])
        {
            var allowedLocationTypes = allowedTypes.Select(l => l.ToString("F")).Join();
            _logger.LogInformation("{LogPrefix} -- no locations of types {LocationTypes} (allowedTypes) found.",
                logPrefix, allowedLocationTypes);
            return Error.NotFound(description: $"no locations of types '{allowedLocationTypes}' (allowedTypes) found {lookupMessage}");
        }

        // The location list is narrowed only when the item carries a non-empty AllowedLocations
        // list. If none of those ids survive, the call ends rather than falling back to the wider
        // list.
        if (item2 is { Type: not ItemType.Generic } and { AllowedLocations: not [] })
        {
            var filteredLocationIdsOrError = filteredLocationsOrError.Where(l => item2.AllowedLocations.Contains(l.Id))?.ToList();
            if (filteredLocationIdsOrError is null or [])
            {
                _logger.LogInformation("{LogPrefix} -- no locations with IDs {Locations} (AllowedLocations) found for {ItemNumber} {ItemType}.",
                    logPrefix, item2.AllowedLocations.Join(), item2.ItemNumber, item2.Type.ToString("F"));
                return Error.NotFound(description: $"no locations with Ids '{item2.AllowedLocations.Join()}' (AllowedLocations) found {lookupMessage}");
            }

            _logger.LogInformation("{LogPrefix} -- modified the location list based on AllowedLocations for '{ItemNumber}'.",
                logPrefix, item2.ItemNumber);
            
            filteredLocationsOrError = filteredLocationIdsOrError;
        }

        var filteredLocations = filteredLocationsOrError!.ToList();
        // An explicit expiration wins. Otherwise it is today (UTC) plus item2's ExpirationDays, or
        // settings.DaysToExpire when that yields null; with DaysToExpire 30 that is today plus 30
        // days.
        var expire = expirationDate
            ?? DateTime.UtcNow.Date.AddDays(item2?.ExpirationDays ?? settings.DaysToExpire);

        // Every suggestion carries the same expiration date.
        var result = filteredLocations.Select(l => new LegacyReplenPutawaySuggestedLocation { ID = l.Id, LocationName = l.Name, ExpirationDate = expire })
            .ToList();

        _logger.LogInformation("{LogPrefix} -- found '{Count}' potential locations, doing first-pass analysis.", logPrefix, result.Count);
#pragma warning disable CS0618
        // First pass: the helper returns the ids of locations already committed for this quantity,
        // and they are removed from result2 below.
        var commitedLocationIds  = (await ReplenHelpers.CheckCommitsReplenPhaseOnePutawayAsync(filteredLocations, data.Quantity)).ToList();
        // Built from ids, not names, and used only in the log message.
        var committedListOfNames = commitedLocationIds.Select(id => $"check log? '{id}'").Join();
#pragma warning restore CS0618
        var result2 = result.Where(r => !commitedLocationIds.Contains(r.ID)).ToList();
        _logger.LogInformation("{LogPrefix} -- {Count} locations committed, leaving: {Remaining}.",
            logPrefix, result.Count - result2.Count, committedListOfNames);

        _logger.LogInformation("{LogPrefix} -- checking for ML image blocking...", logPrefix);
        // A deferred query over held consolidations, reused by the helper and by the per-location
        // lookup in the loop.
        var imageBlockPrps = _mastersCYNOTIAContext.ProductLpnConsolidations.Where(pc => pc.Status == ReplenishmentStatus.Held);
        var blockedLocIdList = await ReplenHelpers.MarkLocationsThatHaveBeenPutawayDoing(_logger, filteredLocations, data.Quantity, imageBlockPrps).ConfigureAwait(false);

        // Iterates a snapshot copy so that result2.Remove inside the loop does not break the
        // enumeration.
        foreach (var result2Location in result2.Where(r => blockedLocIdList.Contains(r.ID)).ToList())
        {
            // The consolidation depends only on item2, not on the location, so every blocked
            // location sees the same mcp; without an item nothing is done.
            var mcp = item2 == null ? null : imageBlockPrps.FirstOrDefault(p => p.ItemId == item2.Id);
            if (mcp == null) continue;
            
            var mclp = _mastersCYNOTIAContext.ProductLpnConsolidators.FirstOrDefault(pc => pc.Id == mcp.Id)!;
            // Only consolidators with at least one completed putaway request are handled; the
            // others are left in result2 untouched.
            if (mclp.PutawayRequestsCompleted > 0)
            {
                // Starts true, so every case that does not clear it leads to a request submission
                // below.
                var regenerate = true;
                switch (mclp.Type)
                {
                    case ReplenishmentType.MRP:
                        // When the percentage is not met, the location is dropped. The
                        // consolidation is also removed from _db unless DoNotCancel is set; this
                        // method does not call SaveChanges itself.
                        if (!ReplenishmentService.GetPercentageMet(_mastersCYNOTIAContext, mcp.Id, mcp.ItemId))
                        {
                            _logger.LogInformation("{LogPrefix} -- MRP: Not ready to replenish, {ItemNumber}/{LocationName} ({QuantityOnHand}/{Minimum}/{Maximum}).", 
                                logPrefix, item2!.ItemNumber, result2Location.LocationName, mcp.QuantityOnHand, mcp.Minimum, mcp.Maximum);
                            if (!mclp.DoNotCancel)
                                _db.ProductLpnConsolidations.Remove(mcp);
                            result2.Remove(result2Location);
                            continue;
                        }
                        break;
                    // Only logs; regenerate stays true.
                    case ReplenishmentType.Zebra:
                        _logger.LogInformation("{LogPrefix} Zebra place doing before new images have processed, but after accepting their counts.", logPrefix);
                        break;
                    // A request is submitted only if some suggestion name starts with "BFR", the
                    // remaining quantity is non-zero, and it is not the case that DoNotCancel is
                    // set with a positive remainder. For example, remaining 5 without DoNotCancel
                    // regenerates; remaining 5 with DoNotCancel does not.
                    case ReplenishmentType.Huntsville:
                        regenerate = false;
                        if (!result.Any(r => r.LocationName.StartsWith("BFR", StringComparison.InvariantCultureIgnoreCase))) 
                            break;
                        if (data.QuantityRemainingToPutaway == 0) 
                            break;
                        if (mclp.DoNotCancel && data.QuantityRemainingToPutaway > 0)
                            break;
                        regenerate = true;
                        _logger.LogInformation("{LogPrefix} -- regenerating location '{LocationName}' from '{Status}' to '{To}' (there is still more work to do).",
                                logPrefix, result2Location.LocationName, mclp.DoNotCancel ? "doNotCancel" : "Huntsville", ReplenishmentType.ADHOC);
                        break;
                    // This early break skips only the station lookup and log; regenerate is still
                    // true from its initial value, so a request is submitted either way.
                    case ReplenishmentType.Wave:
                        if (ItemQualifies(item2!.ItemNumber, CYNOTIA.Mgr.Dom.Constants.MlSkipDoNotCancel) && mclp.DoNotCancel)
                            break;
                        
                        // The station, used only for logging, comes from the consolidator, then
                        // from a cached request whose wave line id matches mclp.Id, then
                        // "unknown".
                        var prPackingStation = mclp.Station
                                               ?? RequestCache?.Values.FirstOrDefault(r => r.Data?.WaveTaskItem?.ProductLpnConsolidationLineId == mclp.Id)?.PackingLocation
                                               ?? "unknown";
                        
                        regenerate = true;
                        _logger.LogInformation("{LogPrefix} -- removing location '{LocationName}' with {QuantityOnHand}x '{ItemNumber}' and '{LotNumber}'/'{ExpirationDate}', because it's not full and packing station '{Station}' needs more on the 'ML' bundle.",
                                logPrefix, result2Location.LocationName, mcp.QuantityOnHand, item2.ItemNumber, mcp.LotNumber, mcp.ExpirationDate, prPackingStation);
                        break;
                    // MRPSeel and Seedling keep regenerate true.
                    case ReplenishmentType.MRPSeel:
                        break;
                    case ReplenishmentType.Seedling:
                        break;
                    // Other types throw unless DoNotCancel is set, in which case a request is
                    // still submitted.
                    default:
                        if (mclp.DoNotCancel)
                            break;

                        var message = $"no ML handling for {mclp.Type}";
                        _logger.LogError("{LogPrefix} -- {Message}.", logPrefix, message);
                        throw new InvalidOperationException(message);
                }

                if (regenerate)
                {
#pragma warning disable CS0618
                    // The request is always ADHOC with zeroed source ids and priority; it uses the
                    // caller's quantity and batch and the consolidator's UoM.
                    var replenRequest = new PutAwayRequestData
                    {
                        BatchId          = data.BatchId,
                        Priority         = 0,
                        FromDemandDetailId = 0,
                        FromLocationId   = 0,
                        Quantity         = (uint)data.Quantity,
                        UoM              = mclp.UoM,
                        UserId           = data.AsUserId,
                        ManualLabelId    = _nextPattern,
                        ReplenishmentType = ReplenishmentType.ADHOC
                    };
#pragma warning restore CS0618

                    // A matching cached request is reused instead of sending a new one, and its
                    // cache key becomes the location's ProposalId.
                    if (IsThereCachedRequestFor(replenRequest, out var cachedKvp))
                    {
                        result2Location.ProposalId = cachedKvp.Key;
                        _logger.LogInformation("{LogPrefix} -- found already submitted request '{ProposalId}'.", logPrefix, cachedKvp.Key);
                        // The returned state is used only to log an error; no other part of it is
                        // read.
                        var responseData = await _mediator.Send(
                                               new GetProposalStateNoWorkData(cachedKvp.Value.ProposalId))
                                           .ConfigureAwait(false);

                        if (responseData.HasError)
                        {
                            _logger.LogInformation("{LogPrefix} -- error retrieving existing proposal state for '{ProposalId}'.", logPrefix, cachedKvp.Key);
                        }
                    }
                    else
                    {
                        _logger.LogInformation("{LogPrefix} -- auto-submitting putaway request: {ReplenRequest}", logPrefix, replenRequest);

                        // The send is awaited, so a failed submit ends the call instead of being
                        // lost; the result is not stored, so the location gets no ProposalId on
                        // this path.
                        await _mediator.Send(replenRequest).ConfigureAwait(false);

                        // Logs the cache size, which this method does not change itself.
                        _logger.LogInformation("{LogPrefix} -- request '{Key}', now '{Count}' queued.",
                            logPrefix, replenRequest?.ToStringNullSafe(), RequestCache.Count);
                    }
                }
            }
            else
            {
                // The log text says "locationId", but the value passed is the location name.
                _logger.LogInformation("{LogPrefix} -- not touching locationId '{Id}'.",
                    logPrefix, result2Location.LocationName);
            }
        }

        // Second pass: locations that the helper marks against the non-held consolidations are
        // removed from the final list.
        var acceptCommitsPrps = _mastersCYNOTIAContext.ProductLpnConsolidations.Where(pc => pc.Status != ReplenishmentStatus.Held);
        var finalLocationIdList = await ReplenHelpers.MarkLocationsThatHaveBeenPutawayDoing(_logger, filteredLocations, data.Quantity, acceptCommitsPrps)
                                                       .ConfigureAwait(false);
        result2 = result2.Where(r => !finalLocationIdList.Contains(r.ID)).ToList();

        // When nothing remains, "core error 1001" is passed as the NotFound error code.
        return result2.Count != 0
            ? result2
            : Error.NotFound("core error 1001");
    }

#pragma warning restore IDE1006
#pragma warning restore CS0618
}
