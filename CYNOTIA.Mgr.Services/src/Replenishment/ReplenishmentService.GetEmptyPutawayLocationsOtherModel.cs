/*
 * Suggests putaway locations for an item in the requesting user's warehouse. The user's warehouse
 * code and a base query over active, binless, non-pick-to-zone PRD locations for the item are
 * prepared first, and the settings then pick the path. When both close-to-area settings are off,
 * the item master and its MEAT pick slot in a PSEC zone must exist. One mode then ranks bins by
 * number and fills up to a volume-based cap with the item's pick-slot bins, while random mode
 * filters the base query directly. The ReplenPutAwaySuggested setting limits how many rows come
 * back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.FullOpt.Models;
using CYNOTIA.Mgr.Services.Repl;
using CYNOTIA.Mgr.Services.Repl.Dto;
using CYNOTIA.Mgr.Services.Replenishment;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using ErrorOr;
using CYNOTIA.Cmn.Exceptions;
using System.Data;
using CYNOTIA.Mgr.Services.Abst.MissingLocations;

namespace CYNOTIA.Mgr.Services.Replenishment
{
    public partial class ReplenishmentService : IReplenishmentService
    {
        /// <summary>
        /// Returns a failure when the item master or its MEAT pick slot can't be found, an empty
        /// list when a close-to-area setting is on, and otherwise the suggested locations.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>>
            GetEmptyPutawayLocations(
                GetEmptyPutawayLocations data
        ) {
            // The settings decide which branch runs below and, through ReplenPutAwaySuggested, how
            // many rows each branch returns.
            var appSettings = await GetAppSettingsAsync().ConfigureAwait(false);

            // SingleAsync throws unless exactly one user has this id. The warehouse code is then
            // used as a substring pattern, so it also matches codes that contain it.
            string warehouseCode = (
                await ctx.User
                    .Where(t => t.Id == data.UserId)
                    .SingleAsync(_ct)
                    .ConfigureAwait(false)
                ).WarehouseCode!;

            // The query is only composed here and runs only when a branch filters and materializes
            // it. Patterns with % on both sides match anywhere in the column, but 'SWIM' and
            // 'CROSSDOCK' have no wildcards, so they exclude only names that equal them under the
            // database's collation.
            IQueryable<Location> query = ctx.Location
                .Where(l => EF.Functions.Like(l.WarehouseCode!, $"%{warehouseCode}%")
                    && (l.BinLocations == null || l.BinLocations == 0)
                    && EF.Functions.Like(l.Status!, $"%{EntityStatus.LocationActive}%")
                    && !EF.Functions.Like(l.Name!, $"%{Missing}%")
                    && !EF.Functions.Like(l.Name!, $"SWIM")
                    && !EF.Functions.Like(l.Name!, $"CROSSDOCK")
                    && EF.Functions.Like(l.ItemNumber!, $"%{data.ItemNumber}%")
                    && EF.Functions.Like(l.Zone!, "%PRD%")
                    && l.PickToZone == false
                );

            // The warehouse code must match exactly, but the item number only has to contain the
            // requested one. With several matching items and no OrderBy, the database decides
            // which item FirstOrDefaultAsync returns.
            ItemMaster? itemMaster = await ctx.ItemMaster.Where(
                im => im.WarehouseCode == warehouseCode
                && EF.Functions.Like(im.Number!, $"%{data.ItemNumber}%")
            ).FirstOrDefaultAsync().ConfigureAwait(false);

            // Suggestions are built only when neither close-to-area option is on. Otherwise the
            // method falls through and returns an empty list.
            if (appSettings.PutawayCloseToPickArea == false &&
                appSettings.PutawayCloseToConsolAreaAtWave == false
            ) {
                // The item master is checked only inside this branch, so with a close-to-area
                // setting on, an unknown item still gets an empty list rather than an error.
                if (itemMaster is null) {
                    return Error.Failure(code: nameof(ItemMaster), description: "Error has occured. Item master not found");
                }

                // The pick slot's dimensions and description are used only by the non-random
                // branch, but the lookup runs in both modes.
                Location? pickSeclocation = await ctx.Location
                    .Where(l => EF.Functions.Like(l.WarehouseCode, $"%{warehouseCode}%")
                        && l.ItemNumber == itemMaster.Number
                        && EF.Functions.Like(l.Name, "%MEAT%")
                        && EF.Functions.Like(l.Status, $"%{EntityStatus.LocationActive}%")
                        && EF.Functions.Like(l.Zone, "%PSEC%")
                    ).FirstOrDefaultAsync().ConfigureAwait(false);

                // Both modes depend on the item's MEAT pick slot in PSEC. Without it the call
                // fails instead of suggesting locations.
                if (pickSeclocation is null) {
                    string errMsg = "Error has occured. Pick sec item to location mapping not found";

                    // The error code is the text "Warehouse", while the item-master failure above
                    // uses "ItemMaster".
                    return Error.Failure(code: nameof(Warehouse), description: errMsg);
                }

                // When this setting is false, bins are ranked and capped. When it is true, rows
                // come straight from the base query.
                if (appSettings.PutawayToRandomBinLocation == false) {
                    int defMaxSlot = 1000;

                    // A slot with zero volume makes the decimal division below throw.
                    decimal slotSize = pickSeclocation.Length * pickSeclocation.Width * pickSeclocation.Height;

                    // Names must begin with the requested item number, a hyphen, the first eight
                    // or fewer characters of the pick slot's description, and another hyphen. For
                    // example, item A1 with description FROZENMEATS gives the pattern
                    // A1-FROZENME-%.
                    IEnumerable<int> picklocationBins = await ctx.Location
                        .Where(
                            l => EF.Functions.Like(l.WarehouseCode, $"%{warehouseCode}%") &&
                                l.ItemNumber == itemMaster.Number!.Trim() &&
                                EF.Functions.Like(l.Name, $"{data.ItemNumber}-{pickSeclocation.Description!.Substring(0, Math.Min(8, pickSeclocation.Description.Length))}-%") &&
                                EF.Functions.Like(l.Status, $"%{EntityStatus.LocationActive}%") &&
                                EF.Functions.Like(l.Zone, "%PSEC%")
                        )
                        .Select(l => l.BinLocations!.Value)
                        .ToArrayAsync(_ct)
                        .ConfigureAwait(false);

                    // The slot cap is the overflow minimum in packages divided by the pick slot's
                    // volume. For example, 200 / 10 gives 20 packages, and a 2 x 1 x 5 slot gives
                    // 10, so the cap is 2. If either quantity is null, the quotient is null and
                    // 1000 packages are used instead.
                    decimal maxSlots = (decimal)((itemMaster.OverflowMinQty /
                            itemMaster.StandardPackageQuantity) ?? defMaxSlot) / slotSize;

                    // The candidates are the base query plus the item's MEAT locations in PRD
                    // zones. Concat keeps rows found by both. For C-class items, MinAisle is the
                    // smallest positive bin among PRD locations named like the item number with
                    // three more hyphen-separated parts and whose aisle appears in the text of
                    // MaxAisle. That subquery does not use l, so every row gets the same value.
                    // The sort therefore ends up ordering by bin number.
                    List<BinLocationAisle<int, int>> bins =
                        await query
                            .Concat(
                                ctx.Location.Where(l =>
                                        EF.Functions
                                            .Like(l.WarehouseCode, $"%{warehouseCode}%")
                                        && EF.Functions.Like(l.Zone, "%PRD%")
                                        && l.PickToZone == false
                                        && EF.Functions.Like(l.ItemNumber, $"%{itemMaster.Number}%")
                                        && EF.Functions.Like(l.Name, "%MEAT%")
                                    )
                            )
                            .Select(
                                l =>
                                    new BinLocationAisle<int, int>
                                    {
                                        BinLocation = l.BinLocations!.Value,
                                        MinAisle = itemMaster.ABCClass == "C" ?
                                            ctx.Location.Where(
                                                l2 =>
                                                    EF.Functions.Like(l2.Name, $"{itemMaster.Number}-%-%-%") &&
                                                    EF.Functions.Like(l2.Zone, "%PRD%") &&
                                                    EF.Functions.Like(itemMaster.MaxAisle.ToString(), $"%{l2.Aisle}%") &&
                                                    l2.BinLocations > 0
                                            ).Min(l2 => l2.BinLocations) : -99999
                                    }
                            )
                            .OrderBy(g => g.MinAisle)
                            .ThenBy(s => s.BinLocation)
                            .ToListAsync(_ct)
                            .ConfigureAwait(false);

                    // The cap is checked before each addition, so once the list reaches maxSlots
                    // every remaining pick bin is skipped. With maxSlots 2.5 and 2 bins listed,
                    // one more bin is added, the count becomes 3, and the loop adds nothing
                    // further. Rows from the database query are never trimmed to the cap.
                    foreach (int picklocationBin in picklocationBins) {
                        if (bins.Any(s => s.BinLocation == picklocationBin) || bins.Count >= maxSlots) {
                            continue;
                        }

                        // Pick-slot bins go after the sorted rows and are not re-sorted. Only
                        // their bin numbers are used from here on.
                        bins.Add(new BinLocationAisle<int, int> { BinLocation = picklocationBin });
                    }

                    // This holds only bin numbers, and the final query matches on bin number
                    // alone. Any base-query location that shares a listed bin is therefore
                    // returned, whatever its name.
                    int[] clearedBins = bins.Select(b => b.BinLocation).ToArray();

                    // GetValueOrDefault turns a null setting into 0, and Take(0) returns no rows.
                    // There is no OrderBy after the bin filter, so the database decides which
                    // matching rows fill the count.
                    return await query
                        .Where(l => clearedBins.Contains(l.BinLocations!.Value))
                        .Select(l =>
                            new ReplenPutawaySuggestedLocation {
                                Name = l.Name,
                                Barcode = l.Barcode,
                                Aisle = l.Aisle,
                                XAxis = l.XAxis,
                                YAxis = l.YAxis,
                                BinLocation = l.BinLocations,
                                Width = l.Width,
                                Length = l.Length,
                                Height = l.Height,
                                WarehouseCode = l.WarehouseCode,
                                Zone = l.Zone,
                                ActivityType = l.ActivityType
                            }
                        ).Take(appSettings.ReplenPutAwaySuggested.GetValueOrDefault())
                        .ToListAsync(_ct)
                        .ConfigureAwait(false);
                } else {
                    // Take runs before Select and with no OrderBy, so the database decides which
                    // matching rows come back.
                    return await query.Where(
                        l => l.WarehouseCode == itemMaster.WarehouseCode &&
                            EF.Functions.Like(l.ItemNumber, "%PSEC%")
                    ).Take(appSettings.ReplenPutAwaySuggested.GetValueOrDefault())
                    .Select(l =>
                        new ReplenPutawaySuggestedLocation {
                            Name = l.Name,
                            Barcode = l.Barcode,
                            Aisle = l.Aisle,
                            XAxis = l.XAxis,
                            YAxis = l.YAxis,
                            BinLocation = l.BinLocations,
                            Width = l.Width,
                            Length = l.Length,
                            Height = l.Height,
                            WarehouseCode = l.WarehouseCode,
                            Zone = l.Zone,
                            ActivityType = l.ActivityType
                        }
                    ).ToListAsync(_ct)
                    .ConfigureAwait(false);
                }
            }

            // This is reached only when a close-to-area putaway setting is enabled.
            return new List<ReplenPutawaySuggestedLocation>();
        }
    }
}
