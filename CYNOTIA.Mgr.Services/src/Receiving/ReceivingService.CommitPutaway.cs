/*
 * Puts received purchase-order stock away into locations. For each commit it checks zone and
 * single-item location rules, then loads the approved receipts that match the commit's item, cart,
 * compartment and lot, and splits the quantity over them. For each receipt it records a putaway,
 * adds the stock through the inventory service, closes receipts that are fully put away and writes
 * a history row, all inside one database transaction. Host notifications are queued as closures
 * and run only after the transaction commits. The response then says whether the PO still has open
 * approved receipts.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Receiving.Models;

namespace CYNOTIA.Mgr.Services.Receiving;

public partial class ReceivingService : IReceivingService
{
    /// <summary>
    /// Validates each commit, splits its quantity over the matching approved receipts, then stores
    /// stock and history per receipt, all in one transaction; the host notifications are sent once
    /// it is committed. remainingPutaways is overwritten per commit, so the response reflects only
    /// the PO of the last commit processed.
    /// </summary>
    public async Task<ErrorOr<PutawayCommitResponse>> CommitPutawayAsync(List<PutawayCommit> commits, int userId,
        int? deviceId, Action<PurchaseOrderPutaway>? newHostTrigger, Action<PoPutaway>? legacyHostTrigger)
    {
        // The settings decide both the zone restriction lookup and which host trigger is queued
        // further down.
        var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
            return Error.NotFound("General.NotFound", "Could not resolve app settings.");

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");

        var isHost = appSettings.PerformOrderOperationsFrom == TabletAppType.Host;

        // An empty array means the user has no zone restriction, and the check inside the loop is
        // skipped.
        var restrictedZoneIds =
            await GetPutawayRestrictedZoneIdsAsync(user, isHost).ConfigureAwait(false);

        // If no device row matches deviceId, device stays null and the history rows and legacy
        // messages use an empty device name.
        var device = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

        // If commits is empty the loop never runs, the empty transaction commits and the response
        // reports all putaways complete.
        var remainingPutaways = 0;
        // Every SaveChangesAsync below writes inside this transaction, so nothing becomes final
        // until CommitAsync after the loop.
        await using var transaction = await _db.Database.BeginTransactionAsync().ConfigureAwait(false);
        // Messages are deferred so that no host hears about a putaway whose transaction is later
        // rolled back.
        var hostMessages = new List<Action>();

        foreach (var commit in commits)
        {
            // The whole call is rejected at the first bad commit; the transaction is then rolled
            // back and no host message is sent, so earlier commits in the list are not kept.
            if (commit.PoIds.Any() is false)
                return Error.Conflict("General.Conflict", "No PO(s) received.");

            // This untracked load exists only to validate the target location against its current
            // inventory; the tracked load further down supplies the names.
            var location = await _db.Locations.AsNoTracking()
                .Include(l => l.Inventories)
                .FirstOrDefaultAsync(l => l.Id == commit.LocationId).ConfigureAwait(false);

            if (location is null)
                return Error.NotFound("General.NotFound", "Location not found.");

            // With restrictions in place, a location that has no zone is rejected as well. For
            // example, allowed zones {3, 5} with a location in zone 4 is refused.
            if (restrictedZoneIds.Length > 0 && (location.ZoneId is null ||
                restrictedZoneIds.Contains(location.ZoneId.Value) is false))
                return Error.Conflict("General.Conflict", "Cannot complete Putaway due to zone restriction.");

            // A location that holds stock and does not allow multiple items accepts the commit
            // only if it already stores this item. An empty location always passes.
            if (location.Inventories.Any() && location.MultipleItems is false &&
                location.Inventories.Where(i => i.ItemMasterId == commit.ItemId).FirstOrDefault() is null)
                return Error.Conflict("General.Conflict",
                    "The selected Location does not allow multiple items.");

            // One timestamp is shared by all history rows written for this commit.
            var timestamp = DateTime.UtcNow;

            // A receipt with no compartment or no lot matches any compartment or lot on the
            // commit. Sorting by ReceivedQuantity fills the smallest receipts first, and the
            // loaded Putaways give each receipt's amount already stored.
            var poReceipts = await _db.PoDetailReceipts
                .Include(pdr => pdr.ReceivedCart)
                .Include(pdr => pdr.PoDetail)
                .Include(pdr => pdr.Putaways)
                .Include(pdr => pdr.PoDetail).ThenInclude(pd => pd.ItemMaster)
                .Include(pdr => pdr.PoDetail).ThenInclude(pd => pd.PoHeader)
                .Where(pdr => commit.PoIds.Contains(pdr.PoDetail.PoHeaderId) &&
                              pdr.PoDetail.ItemMasterId == commit.ItemId &&
                              pdr.ReceivedCartId != null && pdr.ReceivedCartId == commit.CartId &&
                              (pdr.ReceivedCartCompartmentId == null ||
                               pdr.ReceivedCartCompartmentId == commit.CartCompartmentId) &&
                              (pdr.LotNumber == null || pdr.LotNumber == commit.LotNumber) &&
                              pdr.ApprovalStatus == PoReceiptApprovalStatus.Approved)
                .OrderBy(pdr => pdr.ReceivedQuantity)
                .ToListAsync().ConfigureAwait(false);

            if (poReceipts.Any() is false)
                return Error.NotFound("General.NotFound", "Receipt(s) not found.");

            var putawayLocation = await _db.Locations.Include(l => l.Area).Include(l => l.Zone)
                .FirstOrDefaultAsync(l => l.Id == commit.LocationId).ConfigureAwait(false);

            var firstReceipt = poReceipts.First();

            if (firstReceipt is null)
                return Error.NotFound("General.NotFound", "Receipt not found.");

            if (putawayLocation is null)
                return Error.NotFound("General.NotFound", "Putaway location not found.");

            // These values come from the first receipt and are reused for every history row and
            // legacy message of this commit. poId also picks the PO whose open receipts are
            // counted after the loop.
            var poId = firstReceipt.PoDetail.PoHeaderId;
            var bolNumber = firstReceipt.PoDetail.PoHeader.BolNumber ?? string.Empty;
            var itemNumber = firstReceipt.PoDetail.ItemMaster.ItemNumber;
            var itemDescription = firstReceipt.PoDetail.ItemMaster.ItemDescription ?? string.Empty;
            var locationName = putawayLocation.Name ?? string.Empty;
            var zoneName = putawayLocation.Zone?.Name ?? string.Empty;
            // Counts down as receipts absorb the commit quantity.
            var remainingQtyToPutaway = commit.Qty;

            foreach (var poReceipt in poReceipts)
            {
              // Once the commit quantity is used up, the remaining receipts are left untouched.
              if (remainingQtyToPutaway <= 0)
                  continue;

                // This is what the receipt can still give. For example, received 10 with putaways
                // of 4 leaves 6.
                var possibleQty = poReceipt.ReceivedQuantity -
                                  poReceipt.Putaways.Sum(p => p.Quantity);

                // This takes the smaller of the receipt's capacity and the amount still to place.
                // For example, a commit of 15 over receipts able to take 6 and 20 puts away 6,
                // then 9.
                var putawayQty =
                    possibleQty <= remainingQtyToPutaway
                        ? possibleQty
                        : possibleQty > remainingQtyToPutaway
                            ? remainingQtyToPutaway
                            : 0;

                remainingQtyToPutaway -= putawayQty;

                var putaway = new Putaway
                {
                    PoDetailReceiptId = poReceipt.Id,
                    PutawayLocationId = commit.LocationId,
                    PutawayUserId = user.Id,
                    Quantity = putawayQty
                };

                // poReceipt is tracked, so the context also adds this putaway to
                // poReceipt.Putaways, and the sum in the closing check below includes it.
                _db.Putaways.Add(putaway);
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // Stock is added with the receipt's own lot number, which can be null when the
                // receipt had no lot. The host messages use commit.LotNumber instead.
                await _newInventoryService.AddInventoryAsync(new AddOrUpdateInventory
                {
                    ItemId = commit.ItemId,
                    LocationId = commit.LocationId,
                    Quantity = putawayQty,
                    LotNumber = poReceipt.LotNumber,
                    UserId = user.Id,
                    UpdatedBy = user.UserName
                });

                // A receipt whose putaways now equal its received quantity is closed. Clearing its
                // cart and compartment drops it from later cart-based receipt queries.
                if (poReceipt.ReceivedQuantity == poReceipt.Putaways.Sum(p => p.Quantity))
                {
                    poReceipt.Status = PoDetailReceiptStatus.Closed;
                    poReceipt.ReceivedCartId = null;
                    poReceipt.ReceivedCartCompartmentId = null;
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                }

                // One history row is written per receipt. Its PO number comes from the receipt's
                // own header, while the BOL and item fields come from the first receipt.
                _db.HistoryLogs.Add(new HistoryLog
                {
                    PoNumber = poReceipt.PoDetail.PoHeader.PoNumber ?? string.Empty,
                    BolNumber = bolNumber,
                    ItemNumber = itemNumber,
                    ItemDescription = itemDescription,
                    Qty1 = putawayQty.ToString(),
                    Lot = poReceipt.LotNumber,
                    Location1 = locationName,
                    Zone1 = zoneName,
                    User = user.UserName,
                    Device = device?.Name ?? string.Empty,
                    Type = HistoryLogRecordType.Putaway,
                    RecordDateTime = timestamp,
                    Attributes = poReceipt.PoDetail.HostId
                });

                await _db.SaveChangesAsync().ConfigureAwait(false);

                // In host mode only the new trigger is used; if that trigger is null, no message
                // is queued and the legacy branch is still skipped.
                if (appSettings.PerformOrderOperationsFrom == TabletAppType.Host)
                {
                    if (newHostTrigger is null)
                        continue;

                    // The position is read now, after this receipt's stock was added, and the
                    // closure captures the result rather than rereading it at send time.
                    var inventoryPosition =
                        await BuildInventoryPositionAsync(commit.LocationId).ConfigureAwait(false);

                    // The closure captures this iteration's poReceipt and putawayQty, so each
                    // queued message carries its own receipt's values.
                    hostMessages.Add(() => newHostTrigger(new PurchaseOrderPutaway
                    {
                        ItemNumber = itemNumber,
                        ItemId = poReceipt.PoDetail.ItemMaster.Uid,
                        Quantity = putawayQty,
                        LotNumber = commit.LotNumber,
                        SerialNumber = poReceipt.SerialNumber,
                        LocationName = inventoryPosition.LocationName,
                        LocationId = inventoryPosition.LocationId,
                        ZoneName = inventoryPosition.ZoneName,
                        ZoneId = inventoryPosition.ZoneId,
                        FacilityName = inventoryPosition.FacilityName,
                        FacilityId = inventoryPosition.FacilityId,
                        PoNumber = poReceipt.PoDetail.PoHeader.PoNumber,
                        PoLineNumber = poReceipt.PoDetail.LineNumber
                    }));

                    continue;
                }

                // The legacy message is queued only when operations are not run from the host and
                // a legacy trigger was supplied.
                if (legacyHostTrigger is not null)
                {
                    hostMessages.Add(() => legacyHostTrigger(new PoPutaway
                    {
                        PoNumber = poReceipt.PoDetail.PoHeader.PoNumber ?? string.Empty,
                        BolNumber = bolNumber,
                        LineNumber = poReceipt.PoDetail.LineNumber,
                        ItemNumber = itemNumber,
                        ItemDescription = itemDescription,
                        Quantity = putawayQty,
                        LotNumber = commit.LotNumber,
                        SerialNumber = poReceipt.SerialNumber ?? string.Empty,
                        Location = locationName,
                        Area = putawayLocation.Area?.Name ?? string.Empty,
                        LocationType = putawayLocation.LocType.ToString() ?? string.Empty,
                        User = user.UserName,
                        ProductionDate = poReceipt.ProductionDateTime,
                        Device = device?.Name ?? string.Empty,
                        PoType = poReceipt.PoDetail.PoHeader.PoType,
                        CustomField1 = poReceipt.PoDetail.PoHeader.CustomField1 ?? string.Empty,
                        CustomField2 = poReceipt.PoDetail.PoHeader.CustomField2 ?? string.Empty,
                        CustomField3 = poReceipt.PoDetail.PoHeader.CustomField3 ?? string.Empty,
                        CustomField4 = poReceipt.PoDetail.PoHeader.CustomField4 ?? string.Empty,
                        CustomField5 = poReceipt.PoDetail.PoHeader.CustomField5,
                        HostId = poReceipt.PoDetail.HostId ?? string.Empty,
                        PoHostId = poReceipt.PoDetail.PoHeader.HostId ?? string.Empty,
                        ItemCustomField1 = poReceipt.PoDetail.ItemMaster.CustomField1 ?? string.Empty,
                        ItemCustomField2 = poReceipt.PoDetail.ItemMaster.CustomField2 ?? string.Empty,
                        ItemCustomField3 = poReceipt.PoDetail.ItemMaster.CustomField3 ?? string.Empty,
                        ItemCustomField4 = poReceipt.PoDetail.ItemMaster.CustomField4 ?? string.Empty,
                        ItemHostId = poReceipt.PoDetail.ItemMaster.ExternalId ?? string.Empty,
                        ClientCode = poReceipt.PoDetail.PoHeader.Client?.Prefix ?? string.Empty
                    }));
                }
            }

            // The receipts are tracked, so this reload sees the Closed statuses set above without
            // another query of their state.
            var existingOpenPoDetailReceipts = await _db.PoHeaders
                .Include(p => p.PoDetails)
                .ThenInclude(pd => pd.PoDetailReceipts)
                .ThenInclude(pdr => pdr.Putaways)
                .FirstOrDefaultAsync(p => p.Id == poId)
                .ConfigureAwait(false);

            if (existingOpenPoDetailReceipts is not null)
            {
                // The count covers every open approved receipt on the PO, across all items and
                // carts, not just the ones in this commit.
                var openPoDetailReceipts = existingOpenPoDetailReceipts.PoDetails
                    .SelectMany(pod => pod.PoDetailReceipts)
                    .Where(pdr => pdr.Status == PoDetailReceiptStatus.Open &&
                                  pdr.ApprovalStatus == PoReceiptApprovalStatus.Approved)
                    .ToList();
                    
                // For example, if one line still has two approved open receipts, the count is 2
                // and AllPutawaysComplete comes back false.
                remainingPutaways = openPoDetailReceipts.Count;
            }
        }

        await transaction.CommitAsync().ConfigureAwait(false);
        // Messages are sent in the order they were queued, which is commit order and then receipt
        // order within a commit.
        hostMessages.ForEach(send => send());

        return new PutawayCommitResponse
        {
            AllPutawaysComplete = remainingPutaways == 0
        };
    }
}
