/*
 * Commits a blind receipt from a device against a purchase order, creating the order and its lines
 * when they do not exist yet. After checking the request, settings, user and zone restrictions, it
 * groups the incoming receipts by item. It adds their quantities to matching order lines or opens
 * new lines, then writes one receipt row, one receive history entry and at most one host
 * notification per receipt. When the user's group both auto-approves and receives to storage, each
 * receipt is also put away at once and added to inventory. Running totals of expected, received
 * and putaway quantities set the order's final status, and several saves along the way supply the
 * generated ids that later rows point to.
 */
using ErrorOr;
using LinqKit;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Receiving.Models;

namespace CYNOTIA.Mgr.Services.Receiving
{
    public partial class ReceivingService : IReceivingService
    {
        /// <summary>
        /// Returns either the request's receipt ids or the first error hit. The four callbacks are
        /// optional; only the pair matching the configured tablet mode is used, each invoked at
        /// most once per receipt.
        /// </summary>
        public async Task<ErrorOr<BlindReceivingCommitResponse>> BlindReceivingCommitAsync(
            BlindReceivingCommitRequest data,
            int userId,
            int deviceId,
            Action<PurchaseOrderReceive> newReceivedHostTrigger = null,
            Action<PoReceive> legacyReceivedHostTrigger = null,
            Action<PurchaseOrderPutaway> newPutawayHostTrigger = null,
            Action<PoPutaway> legacyPutawayHostTrigger = null)
        {
            // An empty receipt list is rejected before any lookup, and a null request
            // short-circuits before Receipts is read.
            if (data == null || !data.Receipts.Any())
                return Error.Validation("General.Validation", "No data received.");

            if (string.IsNullOrWhiteSpace(data.PoNumber))
                return Error.Validation("General.Validation", "No PO number received.");

            // The branches below read these settings for portal mode, lot tracking, tablet mode
            // and the lot-expiry default.
            var std = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (std == null)
                return Error.NotFound("General.NotFound", "Could not resolve app settings.");

            // In customer portal mode a client id is required, because a newly created order is
            // tied to it below.
            if (std.CustomerPortal && !data.ClientId.HasValue)
                return Error.Validation("General.Validation", "No Client received");

            var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
            if (user == null)
                return Error.NotFound("General.NotFound", "Could not find user.");

            // The user group carries the blind receiving settings read later, so a user without a
            // group cannot commit.
            if (user.UserGroup == null)
                return Error.Conflict("General.Conflict", "User not assigned to a user group.");

            // In the new tablet mode the restriction is limited to the current zone. The zone ids
            // and each receipt's location id go to AllLocationsInZonesAsync, and a false result
            // ends the call with a conflict before anything is written.
            var currentZoneOnly = std.PerformOrderOperationsFrom == TabletAppType.New;
            var restrictedZoneIds = await GetBlindReceivingRestrictedZoneIdsAsync(user, currentZoneOnly)
                .ConfigureAwait(false);
            var canReceiveToLocations = await AllLocationsInZonesAsync(
                restrictedZoneIds,
                data.Receipts.Select(r => r.LocationId))
                .ConfigureAwait(false);
            if (!canReceiveToLocations)
                return Error.Conflict("General.Conflict", "Cannot receive due to zone restriction.");

            // The order is found by a case-insensitive match on its number. Its client, lines,
            // earlier receipts and their putaways are loaded because the totals below sum them.
            var po = await _db.PoHeaders.Include(ph => ph.Client)
                                        .Include(ph => ph.PoDetails)
                                        .Include(ph => ph.PoDetails).ThenInclude(pd => pd.PoDetailReceipts)
                                        .Include(ph => ph.PoDetails).ThenInclude(pd => pd.PoDetailReceipts).ThenInclude(pdr => pdr.Putaways)
                                        .FirstOrDefaultAsync(p => p.PoNumber.ToUpper() == data.PoNumber.ToUpper())
                                        .ConfigureAwait(false);

            // An unknown number creates a new blind order. It is saved at once so its generated Id
            // exists for the PoHeaderId of the lines added later.
            if (po == null)
            {
                po = new PoHeader
                {
                    Status = PoHeaderStatus.New,
                    PoNumber = data.PoNumber,
                    CreateDateTime = DateTime.UtcNow,
                    PoType = PoHeaderType.Blind,
                    BlindPo = true,
                    PoDetails = new List<PoDetail>()
                };

                if (std.CustomerPortal && data.ClientId.HasValue)
                {
                    po.ClientId = data.ClientId;
                    // The client order number joins the request's prefix, the configured
                    // deliminator and the order number. For example, prefix AB, deliminator '-'
                    // and number 1001 give AB-1001.
                    po.ClientPoNumber = $"{data.ClientPrefix}{std.ClientDeliminator}{data.PoNumber}";
                }

                _db.PoHeaders.Add(po);
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
            else
            {
                // An existing order is reset to New here and gets its final status at the end of
                // the method.
                po.Status = PoHeaderStatus.New;
            }

            // receivedPoQty starts with this request's quantities and later adds each earlier
            // receipt, while quantities holds the summed quantity per item id. receiptsByItem
            // loses each item matched to an existing line, leaving only items that need a new
            // line, while receiptsByItemNew keeps all items.
            var receivedPoQty = 0;
            var quantities = new Dictionary<int, int>();
            var receiptsByItem = new Dictionary<int, List<BlindReceivingReceipt>>();
            var receiptsByItemNew = new Dictionary<int, List<BlindReceivingReceipt>>();
            foreach (var receipt in data.Receipts)
            {
                // The check runs per receipt inside the loop, so a blank lot returns this error
                // after an unknown order number has already been saved as a new order above.
                if (std.TrackLotInventory && receipt.RequireLotNumber && string.IsNullOrEmpty(receipt.LotNumber))
                    return Error.Validation("General.Validation", $"Lot for item '{receipt.ItemNumber}' can't be blank.");

                receivedPoQty += receipt.ReceivedQty;

                // Both dictionaries get the same keys in this loop, so checking one decides for
                // both. For example, receipts of 5 and 3 for item A and 2 for item B give
                // quantities A=8, B=2 and a receivedPoQty of 10.
                if (receiptsByItemNew.ContainsKey(receipt.ItemId))
                {
                    quantities[receipt.ItemId] += receipt.ReceivedQty;
                    receiptsByItem[receipt.ItemId].Add(receipt);
                    receiptsByItemNew[receipt.ItemId].Add(receipt);
                }
                else
                {
                    quantities[receipt.ItemId] = receipt.ReceivedQty;
                    receiptsByItem[receipt.ItemId] = new List<BlindReceivingReceipt> { receipt };
                    receiptsByItemNew[receipt.ItemId] = new List<BlindReceivingReceipt> { receipt };
                }
            }

            // overallLineNumber ends one past the highest existing line number, so new lines
            // continue the numbering; with no lines it stays 1.
            var overallLineNumber = 1;
            var expectedPoQty = 0;
            var putawayPoQty = 0;
            var poDetails = new Dictionary<PoDetail, List<BlindReceivingReceipt>>();
            if (po.PoDetails.Any())
            {
                foreach (var detail in po.PoDetails)
                {
                    if (detail.LineNumber >= overallLineNumber)
                        overallLineNumber = detail.LineNumber + 1;

                    // A matching line has this request's total added to its expected quantity, so
                    // blind receipts raise the expectation instead of being checked against it. In
                    // the example, a line for A expecting 10 becomes 18.
                    if (receiptsByItemNew.ContainsKey(detail.ItemMasterId))
                    {
                        detail.ExpectedQuantity += quantities[detail.ItemMasterId];
                        receiptsByItem.Remove(detail.ItemMasterId);
                        poDetails[detail] = receiptsByItemNew[detail.ItemMasterId];
                    }
                    // Every line adds its earlier received and putaway quantities to the
                    // order totals used for the status.
                    foreach (var detailReceipt in detail.PoDetailReceipts)
                    {
                        receivedPoQty += detailReceipt.ReceivedQuantity;
                        foreach (var putaway in detailReceipt.Putaways)
                        {
                            putawayPoQty += putaway.Quantity;
                        }
                    }

                    // expectedPoQty sums each line's expected quantity after the increase. If line
                    // A already had 4 received and 4 put away, the totals so far are expected 18,
                    // received 14 and putaway 4.
                    expectedPoQty += detail.ExpectedQuantity;
                }
            }

            if (receiptsByItem.Any())
            {
                foreach (var kvp in receiptsByItem)
                {
                    var detail = new PoDetail
                    {
                        PoHeaderId = po.Id,
                        ItemMasterId = kvp.Key,
                        ExpectedQuantity = quantities[kvp.Key],
                        LineNumber = overallLineNumber,
                        PoDetailReceipts = new List<PoDetailReceipt>()
                    };

                    _db.PoDetails.Add(detail);
                    poDetails[detail] = kvp.Value;
                    expectedPoQty += detail.ExpectedQuantity;
                    overallLineNumber++;
                }
            }

            // Saving here gives the new lines their Ids, which each receipt row below uses as
            // PoDetailId.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // One timestamp is shared by the lots, receipts, putaways and history rows written in
            // this call.
            var timestamp = DateTime.UtcNow;
            var rowIds = new List<Guid>();

            // Both flags come from the user's group. receiveToStorage also picks which total the
            // final status compares and autoApprove sets each receipt's approval status; both
            // together trigger the immediate putaway.
            var receiveToStorage = user.UserGroup.ReceivingBlindSettings.ReceiveToStorage;
            var autoApprove = user.UserGroup.ReceivingBlindSettings.AutoApprovePurchaseOrderReceipts;

            // A missing device is allowed: receipts then carry no device id, and triggers and
            // history get an empty device name.
            var device = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

            foreach (var kvp in poDetails)
            {
                foreach (var receiptData in kvp.Value)
                {
                    // The lot number is normalized before the lookup and before it is copied to
                    // the receipt, trigger, history and inventory records.
                    receiptData.LotNumber = receiptData.LotNumber.NormalizeScan();

                    if (std.TrackLotInventory && receiptData.RequireLotNumber)
                    {
                        // A lot is created only when tracking is on, the receipt requires one, and
                        // no lot with the same number exists when case is ignored.
                        var lotExists = await _db.Lots.AnyAsync(l => l.LotNumber.ToUpper() == receiptData.LotNumber.ToUpper()).ConfigureAwait(false);
                        if (!lotExists)
                        {
                            // The expiry is the creation timestamp when the settings default to it
                            // or the request sends none; otherwise the sent text is parsed with
                            // DateTime.Parse and converted to UTC. The lot is saved at once, so a
                            // later receipt with the same lot number in this request finds it.
                            Lot lot = new()
                            {
                                LotNumber = receiptData.LotNumber,
                                CreatedDateTime = timestamp,
                                UpdatedDateTime = timestamp,
                                UpdatedBy = user.UserName,

                                ExpirationDate = std.DefaultLotExpirationToCreatedDate || string.IsNullOrWhiteSpace(receiptData.LotExpirationDateTime)
                                                    ? timestamp
                                                    : DateTime.Parse(receiptData.LotExpirationDateTime).ToUniversalTime()

                            };

                            _db.Lots.Add(lot);
                            await _db.SaveChangesAsync().ConfigureAwait(false);

                            _ = lot.LotNumber;
                        }
                    }

                    // The returned ids are the request's own receipt ids, collected in processing
                    // order, which groups them per order line rather than following the request.
                    rowIds.Add(receiptData.Id);

                    // Each receipt row is Completed, and without auto-approval its approval stays
                    // Pending.
                    PoDetailReceipt poDetailReceipt = new()
                    {
                        PoDetailId = kvp.Key.Id,
                        DeviceId = device?.Id,
                        ReceivedUserId = user.Id,
                        ReceivedQuantity = receiptData.ReceivedQty,
                        LotNumber = receiptData.LotNumber,
                        ReceivedCartId = receiptData.CartId,
                        ReceivedCartCompartmentId = receiptData.CartCompartmentId,
                        ReceivedLocationId = receiptData.LocationId,
                        ReceivedDateTime = timestamp,
                        Status = PoDetailReceiptStatus.Completed,
                        ApprovalStatus = autoApprove ? PoReceiptApprovalStatus.Approved : PoReceiptApprovalStatus.Pending,
                        Putaways = new()
                    };

                    _db.PoDetailReceipts.Add(poDetailReceipt);

                    // The item is read only for its Uid, number, description, external id and
                    // custom fields; a missing item gives empty text or Guid.Empty in the
                    // triggers.
                    var item = await _db.ItemMasters.FirstOrDefaultAsync(i => i.Id == receiptData.ItemId).ConfigureAwait(false);

                    // The location, zone and facility names and ids from this position feed the
                    // new-mode triggers and the zone in history.
                    var position = await BuildInventoryPositionAsync(receiptData.LocationId).ConfigureAwait(false);

                    // The tablet mode decides which trigger shape is sent. In both shapes, the
                    // line number is taken from the first order line for the receipt's item.
                    if (std.PerformOrderOperationsFrom == TabletAppType.New)
                    {
                        // The new-mode receive trigger sends the item number from the request but
                        // the item Uid from the database.
                        newReceivedHostTrigger?.Invoke(new()
                        {
                            ItemNumber = receiptData.ItemNumber,
                            ItemId = item?.Uid ?? Guid.Empty,
                            Quantity = receiptData.ReceivedQty,
                            LotNumber = receiptData.LotNumber,
                            LocationName = position.LocationName,
                            LocationId = position.LocationId,
                            ZoneName = position.ZoneName,
                            ZoneId = position.ZoneId,
                            FacilityName = position.FacilityName,
                            FacilityId = position.FacilityId,
                            PoNumber = po.PoNumber,
                            PoLineNumber = po.PoDetails.Where(pod => pod.ItemMasterId == kvp.Key.ItemMasterId).First().LineNumber
                        });
                    }
                    else
                    {
                        // The legacy trigger adds order, line and item custom fields and the
                        // client prefix, replacing missing text with empty strings.
                        legacyReceivedHostTrigger?.Invoke(new PoReceive
                        {
                            PoNumber = po.PoNumber ?? string.Empty,
                            BolNumber = po.BolNumber ?? string.Empty,
                            LineNumber = po.PoDetails.Where(pod => pod.ItemMasterId == kvp.Key.ItemMasterId).First().LineNumber,
                            ItemNumber = receiptData.ItemNumber,
                            ItemDescription = receiptData.ItemDescription,
                            Quantity = receiptData.ReceivedQty,
                            LotNumber = receiptData.LotNumber,
                            Location = receiptData.LocationName,
                            Cart = receiptData.CartName,
                            User = user.UserName,
                            Device = device?.Name ?? string.Empty,
                            PoHostId = po.HostId ?? string.Empty,
                            HostId = po.PoDetails.Where(pod => pod.ItemMasterId == kvp.Key.ItemMasterId).First().HostId ?? string.Empty,
                            CustomField1 = po?.CustomField1 ?? string.Empty,
                            CustomField2 = po?.CustomField2 ?? string.Empty,
                            CustomField3 = po?.CustomField3 ?? string.Empty,
                            CustomField4 = po?.CustomField4 ?? string.Empty,
                            CustomField5 = po?.CustomField5,
                            ItemCustomField1 = item?.CustomField1 ?? string.Empty,
                            ItemCustomField2 = item?.CustomField2 ?? string.Empty,
                            ItemCustomField3 = item?.CustomField3 ?? string.Empty,
                            ItemCustomField4 = item?.CustomField4 ?? string.Empty,
                            ClientCode = po?.Client?.Prefix ?? string.Empty
                        });
                    }

                    // Each receipt writes its own receive history entry, even when the same item
                    // appears on several receipts.
                    _db.HistoryLogs.Add(new()
                    {
                        PoNumber = po.PoNumber,
                        BolNumber = po.BolNumber,
                        ItemNumber = receiptData.ItemNumber,
                        ItemDescription = receiptData.ItemDescription,
                        Qty1 = receiptData.ReceivedQty.ToString(),
                        Lot = receiptData.LotNumber,
                        CartLabel = receiptData.CartName,
                        Location1 = receiptData.LocationName,
                        Zone1 = position.ZoneName,
                        User = user.UserName,
                        Device = device?.Name ?? string.Empty,
                        Type = HistoryLogRecordType.Receive,
                        RecordDateTime = timestamp
                    });

                    // This save gives the receipt row its Id, which the putaway below refers to.
                    await _db.SaveChangesAsync().ConfigureAwait(false);

                    // Auto putaway if configured and user can putaway
                    if (autoApprove && receiveToStorage)
                    {
                        // The putaway covers the full received quantity at the received location,
                        // so with both flags on, the putaway total rises by the same amount as the
                        // received total; in the example it reaches 14.
                        putawayPoQty += poDetailReceipt.ReceivedQuantity;

                        _db.Putaways.Add(new()
                        {
                            PoDetailReceiptId = poDetailReceipt.Id,
                            PutawayDateTime = timestamp,
                            Quantity = poDetailReceipt.ReceivedQuantity,
                            PutawayLocationId = poDetailReceipt.ReceivedLocationId,
                            PutawayUserId = user.Id
                        });

                        // LocationId falls back to 0 when the receipt has none.
                        var putawayResult = await _newInventoryService.AddInventoryAsync(new AddOrUpdateInventory
                        {
                            ItemId = receiptData.ItemId,
                            LocationId = receiptData.LocationId ?? 0,
                            Quantity = receiptData.ReceivedQty,
                            LotNumber = receiptData.LotNumber,
                            LotExpirationDateTime = receiptData.LotExpirationDateTime,
                            UserId = user.Id,
                            UpdatedBy = user.UserName
                        });
                        // An inventory error returns at once, and rows persisted by the earlier
                        // saves stay in place.
                        if (putawayResult.IsError)
                            return putawayResult.Errors;

                        // The putaway history entry stores the order line's HostId in Attributes
                        // and has no cart label, unlike the receive entry.
                        _db.HistoryLogs.Add(new()
                        {
                            PoNumber = po.PoNumber,
                            BolNumber = po.BolNumber,
                            ItemNumber = receiptData.ItemNumber,
                            ItemDescription = receiptData.ItemDescription,
                            Qty1 = poDetailReceipt.ReceivedQuantity.ToString(),
                            Lot = receiptData.LotNumber,
                            Location1 = receiptData.LocationName,
                            Zone1 = position.ZoneName,
                            User = user.UserName,
                            Device = device?.Name ?? string.Empty,
                            Type = HistoryLogRecordType.Putaway,
                            RecordDateTime = timestamp,
                            Attributes = kvp.Key.HostId
                        });

                        // The location is read without tracking only to supply the area name and
                        // location type to the legacy putaway trigger.
                        var loc = await _db.Locations.AsNoTracking().Include(l => l.Area).FirstOrDefaultAsync(l => l.Id == receiptData.LocationId).ConfigureAwait(false);
                        if (std.PerformOrderOperationsFrom == TabletAppType.New)
                        {
                            if (newPutawayHostTrigger != null)
                            {
                                // Unlike the receive trigger, the putaway trigger takes the item
                                // number from the database item.
                                newPutawayHostTrigger(new PurchaseOrderPutaway
                                {
                                    ItemNumber = item?.ItemNumber ?? string.Empty,
                                    ItemId = item?.Uid ?? Guid.Empty,
                                    Quantity = poDetailReceipt.ReceivedQuantity,
                                    LotNumber = receiptData.LotNumber,
                                    LocationName = position.LocationName,
                                    LocationId = position.LocationId,
                                    ZoneName = position.ZoneName,
                                    ZoneId = position.ZoneId,
                                    FacilityName = position.FacilityName,
                                    FacilityId = position.FacilityId,
                                    PoNumber = po.PoNumber,
                                    PoLineNumber = po.PoDetails.Where(pod => pod.ItemMasterId == kvp.Key.ItemMasterId).First().LineNumber
                                });
                            }
                        }
                        else
                        {
                            if (legacyPutawayHostTrigger != null)
                            {
                                legacyPutawayHostTrigger(new PoPutaway
                                {
                                    PoNumber = po.PoNumber ?? string.Empty,
                                    BolNumber = po.BolNumber ?? string.Empty,
                                    LineNumber = po.PoDetails.Where(pod => pod.ItemMasterId == kvp.Key.ItemMasterId).First().LineNumber,
                                    ItemNumber = item?.ItemNumber ?? string.Empty,
                                    ItemDescription = item?.ItemDescription ?? string.Empty,
                                    Quantity = poDetailReceipt.ReceivedQuantity,
                                    LotNumber = receiptData.LotNumber,
                                    Location = receiptData.LocationName,
                                    Area = loc?.Area?.Name ?? string.Empty,
                                    User = user.UserName,
                                    Device = device?.Name ?? string.Empty,
                                    PoType = po.PoType,
                                    PoHostId = po.HostId ?? string.Empty,
                                    CustomField1 = po.CustomField1 ?? string.Empty,
                                    CustomField2 = po.CustomField2 ?? string.Empty,
                                    CustomField3 = po.CustomField3 ?? string.Empty,
                                    CustomField4 = po.CustomField4 ?? string.Empty,
                                    CustomField5 = po.CustomField5,
                                    ItemCustomField1 = item?.CustomField1 ?? string.Empty,
                                    ItemCustomField2 = item?.CustomField2 ?? string.Empty,
                                    ItemCustomField3 = item?.CustomField3 ?? string.Empty,
                                    ItemCustomField4 = item?.CustomField4 ?? string.Empty,
                                    ItemHostId = item?.ExternalId ?? string.Empty,
                                    LocationType = loc?.LocType.ToString() ?? string.Empty,
                                    ClientCode = po.Client?.Prefix ?? string.Empty
                                });
                            }
                        }

                        // This save persists the putaway row and its history entry.
                        await _db.SaveChangesAsync().ConfigureAwait(false);
                    }
                }
            }

            // With receiveToStorage, putaway must reach expected for Complete; without it,
            // received reaching expected gives PutawayNeeded; anything short gives Open. In the
            // example, a putaway of 14 against an expected 20 leaves the order Open.
            if (receiveToStorage && putawayPoQty >= expectedPoQty)
                po.Status = PoHeaderStatus.Complete;
            else if (!receiveToStorage && receivedPoQty >= expectedPoQty)
                po.Status = PoHeaderStatus.PutawayNeeded;
            else
                po.Status = PoHeaderStatus.Open;

            // The final save persists the status chosen above.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return new BlindReceivingCommitResponse { RowIds = rowIds };
        }
    }
}
