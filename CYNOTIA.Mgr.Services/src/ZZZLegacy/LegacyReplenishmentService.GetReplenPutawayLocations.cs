/*
 * Builds the suggested putaway locations for replenishment, for a user who holds the
 * PickListMakeList permission. GetReplenPutawayLocationsAsync checks the user, loads the table's
 * app settings and turns each demand result from NeedInReplenishmentAsync into a suggestion. It
 * then appends rows from GetLocationsBasedOnFIFO that are not already in the list, and sorts the
 * result. ProcessOutboundsMasterDataAsync sums the outstanding quantity of a query of outbounds.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Entities;
using CYNOTIA.Mgr.Services.Abst.Entities.Replenishment;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// DEPRECATED — superseded by <see cref="ReplenishmentService"/>.
///
/// Retained as a reference only — do not inject into the new workflow.
/// </summary>
[Obsolete("Use ReplenishmentService for the new (Facility-based, FulfillableConsolidationLine-driven) replenishment flow.")]
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
    /// <summary>
    /// Intermediate snapshot of replen need derived from open Outbounds.
    /// One row per Item (not per Outbound).
    /// </summary>
    private sealed class ReplenAggregateNeedData
    {
        public int ItemId { get; init; }
        public int UomId { get; init; }
        /// <summary>
        /// The amount ordered minus the amount assigned and picked, with no clamp, so it can be
        /// negative: ordered 10, assigned 3 and picked 2 gives 5.
        /// </summary>
        public long NeedQuantity { get; init; }
    }

    public async Task<ErrorOr<IEnumerable<LegacyReplenPutawaySuggestedLocation>>> GetReplenPutawayLocationsAsync(
        LegacyGetSuggestedPutawayLocations data)
    {
        var user = await unitOfWork.Users
            .GetByTableIdUserNameAsync(data.UserName, data.TableId).ConfigureAwait(false);
        // A NotFound error is returned when no user matches both the user name and the table id.
        if (user is null) return Error.NotFound("User not found.");
        // The check looks for the enum member's name as text inside AuthorizedAccess.
        if (!user.AuthorizedAccess!.Contains($"{UserAccessPerm.UserAccessType.PickListMakeList}"))
        {
            // The refused attempt is logged before the Unauthorized error is returned.
            await ILogService.LogUnauthorizedUserAsync(user.Id, request: "Get suggest putaway locations V2", "Not have authorized access",
                UserAccessPerm.UserAccessType.PickListMakeList).ConfigureAwait(false);
            return Error.Unauthorized("User does not have permission.");
        }
        var suggestedLocations = new List<LegacyReplenPutawaySuggestedLocation>();

        // Get suggested put away locations based on FIFO #2 open Outbound Orders (promised dates)
        var oubsData = GetLocationsBasedOnFIFO(user);

        var appSettings = await unitOfWork.AppSettingsManager
            .GetByTableIdAsync(data.TableId).ConfigureAwait(false);

        // OutboundOrderMaxDaysForReplen limits the demand search. An error result is returned as
        // is, and the FIFO rows already fetched are dropped.
        var demandOfProductsResult = await NeedInReplenishmentAsync(user, appSettings.OutboundOrderMaxDaysForReplen)
            .ConfigureAwait(false);

        if (demandOfProductsResult.IsError)
            return demandOfProductsResult.Errors;

        foreach (var it in demandOfProductsResult.Value)
        {
            // The boolean argument after the UOM precision is true only when a final putaway
            // location was found.
            suggestedLocations.Add(
                new LegacyReplenPutawaySuggestedLocation(data.RequestType,
                    it.LocationToReplenish.Id, it.LocationToReplenish!.Barcode, it.LocationToReplenish!.UnitsPermitted,
                    it.LocationToReplenish!.TotalQty, it.ItemId, it.ItemCode, it.SourceLocation.Id,
                    it.SourceLocation.Barcode, it.ItemDescription, it.ItemUpc, it.ItemAsin, it.UomId, 
                    user.DefaultUomLengthPrecision, it.LocationForFinalPutaway is not null ,it.TransferNeedUnits, AisleNoToBeVisited: it.AisleNoToBeVisited));
        }

        // Get suggested put away locations based on Outbound Orders with less than X days
        foreach (var it in oubsData)
        {
            // Demand-based rows take priority. A FIFO row is skipped when a row with the same
            // pickable location id, source barcode and item code is already present. Each check
            // scans the whole list.
            if (!suggestedLocations.Any(y => y.PickableLocationId == it.pickableLocationId &&
                                             y.SourceLocationBarcode == it.sourceLocationBarcode &&
                                             y.ItemCode == it.itemCode))
            {
                suggestedLocations.Add(it);
            }
        }

        // Rows are sorted by pickable barcode in ascending order, then by source barcode in
        // descending order.
        return suggestedLocations.OrderBy(x => x.PickableLocationBarcode)
            .ThenByDescending(y => y.SourceLocationBarcode).ToList();
    }

    private async Task<ReplenAggregateNeedData> ProcessOutboundsMasterDataAsync(
        IQueryable<Outbound> openOutbounds,
        int pickableLocTypeId)
    {
        return await Task.Run(async () =>
        {
            //Get List of SKUs
            var itemsQty = openOutbounds
                .GroupBy(x => new { x.UomId, x.Item.ItemCode })
                .Select(g => new ReplenAggregateNeedData
                {
                    ItemId = g.First().ItemId,
                    UomId = g.Key.UomId,
                    NeedQuantity = g.Sum(x => x.QtyOrdered - (x.QtyAssigned + x.QtyPicked))
                }).AsNoTracking();

            // Only the first group's row is returned. With no open outbounds, FirstOrDefault
            // yields null despite the null-forgiving operator.
            return (await itemsQty.ToListAsync().ConfigureAwait(false)).FirstOrDefault()!;
        }).ConfigureAwait(false);
    }

}
