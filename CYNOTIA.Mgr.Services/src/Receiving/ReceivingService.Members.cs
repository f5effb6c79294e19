/*
 * Serves handheld receiving over ManagerContext: it lists, reads and reopens open POs, checks
 * scanned carts, locations, lots and items, suggests and checks putaway locations, and records
 * problem receipts. Several public members only reorder their arguments and forward to commit
 * methods of the same partial class. Zone limits all follow one rule: a helper returns the user's
 * zone ids, an empty array means no limit, and InZones or AllLocationsInZonesAsync test locations
 * against it. Only ReopenPosAsync and RecordPutawayProblemReceiptAsync save changes.
 */
using System.Text;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Receiving.Enums;
using CYNOTIA.Mgr.Services.Receiving.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.Users;

namespace CYNOTIA.Mgr.Services.Receiving;

#pragma warning disable CS0618 // PoHeader, PoDetail, PoDetailReceipt, Putaway and Cart are the receiving model in use
/// <summary>
/// The constructor, the IReceivingService members the other pieces do not hold, the adapters from
/// the interface to the pieces' own method forms, and the helpers the pieces call.
/// </summary>
public partial class ReceivingService
{
    /// <summary>Location types stock is put away into (as in PoReceiveService).</summary>
    private static readonly LocationType[] StorableTypes =
        [LocationType.Pick, LocationType.Reserve, LocationType.Hold, LocationType.BackStock, LocationType.Replenish];

    private readonly ManagerContext _db;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IUserService _userService;
    private readonly IInventoryService _newInventoryService;

    public ReceivingService(ManagerContext db, IAppSettingsService appSettingsService, IUserService userService,
        IInventoryService newInventoryService)
    {
        _db = db;
        _appSettingsService = appSettingsService;
        _userService = userService;
        _newInventoryService = newInventoryService;
    }

    // ---- interface forms of the pieces' methods ----------------------------------------------

    /// <inheritdoc />
    public Task<ErrorOr<BlindReceivingCommitResponse>> CommitBlindReceiptsAsync(int userId, int deviceId,
        BlindReceivingCommitRequest data, Action<PoReceive>? legacyReceivedHostTrigger,
        Action<PurchaseOrderReceive>? newReceivedHostTrigger, Action<PoPutaway>? legacyPutawayHostTrigger,
        Action<PurchaseOrderPutaway>? newPutawayHostTrigger) =>
        BlindReceivingCommitAsync(data, userId, deviceId, newReceivedHostTrigger, legacyReceivedHostTrigger,
            newPutawayHostTrigger, legacyPutawayHostTrigger);

    /// <inheritdoc />
    public Task<ErrorOr<PutawayCommitResponse>> CommitPutawayAsync(int userId, int deviceId, List<PutawayCommit> data,
        Action<PoPutaway>? legacyHostTrigger, Action<PurchaseOrderPutaway>? newHostTrigger) =>
        CommitPutawayAsync(data, userId, deviceId, newHostTrigger, legacyHostTrigger);

    /// <inheritdoc />
    public async Task<ErrorOr<List<PutawayItem>>> GetPutawaysAsync(int userId, int deviceId, string data)
    {
        // data is the scanned cart label; the worklist is that cart's receipts.
        var label = data.NormalizeScan();
        // Both sides are upper-cased so a scanned label matches in any casing. The worklist is
        // then built from that cart's id.
        var cart = await _db.Carts.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Label.ToUpper() == label!.ToUpper()).ConfigureAwait(false);
        if (cart is null)
            return Error.NotFound("General.NotFound", "Cart not found.");

        return await GetPutawayItemsAsync(cart.Id).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<ErrorOr<List<PutawayItem>>> GetAllOpenPutawaysAsync() => GetPutawayItemsAsync(null);

    // ---- purchase orders -----------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<ReceivingPoHeader>>> GetOpenPosAsync(int userId)
    {
        // A user with no group is rejected because the zone setting is read from the group.
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");

        // With RestrictPurchaseOrdersByZone, only POs with an item whose putaway zone is one of
        // the user's zones; a user with no zones is not restricted.
        int[] zoneIds = user.UserGroup.ReceivingSettings.RestrictPurchaseOrdersByZone
            ? await UserZoneIdsAsync(user.Id, null).ConfigureAwait(false)
            : [];

        // Every PO that is not Complete is listed. With zones, a PO qualifies when at least one of
        // its lines has an item whose putaway zone is among them; items without a putaway zone
        // never qualify it.
        var query = _db.PoHeaders.AsNoTracking().Where(p => p.Status != PoHeaderStatus.Complete);
        if (zoneIds.Length > 0)
            query = query.Where(p => p.PoDetails.Any(d => d.ItemMaster.PutawayZoneId != null &&
                                                         zoneIds.Contains(d.ItemMaster.PutawayZoneId.Value)));

        // Totals are computed in the query. Lines expecting 10 and 5, with receipts of 4 and 5,
        // show 15 expected and 9 received.
        var pos = await query
            .OrderBy(p => p.PoNumber)
            .Select(p => new ReceivingPoHeader
            {
                Id = p.Id,
                PoNumber = p.PoNumber,
                BolNumber = p.BolNumber ?? string.Empty,
                Vendor = p.VendorName ?? string.Empty,
                LineCount = p.PoDetails.Count,
                TotalExpectedQty = p.PoDetails.Sum(d => d.ExpectedQuantity),
                TotalReceivedQty = p.PoDetails.SelectMany(d => d.PoDetailReceipts).Sum(r => r.ReceivedQuantity)
            })
            .ToListAsync().ConfigureAwait(false);

        return pos;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<ReceivingGetPoLinesResponse>> GetPoLinesAsync(int userId, ReceivingGetPoLinesModel data)
    {
        // Null data, null PoIds and an empty list are all rejected the same way.
        if (data?.PoIds == null || data.PoIds.Count == 0)
            return Error.Validation("General.Validation", "No PO(s) received.");

        // Ids that match no PO are skipped without an error; NotFound is returned only when none
        // match.
        var pos = await _db.PoHeaders.AsNoTracking()
            .Include(p => p.PoDetails).ThenInclude(d => d.PoDetailReceipts)
            .Include(p => p.PoDetails).ThenInclude(d => d.ItemMaster).ThenInclude(i => i.PutawayZone)
            .Include(p => p.PoDetails).ThenInclude(d => d.ItemMaster).ThenInclude(i => i.PreferredPutawayLocation)
            .Include(p => p.PoDetails).ThenInclude(d => d.ItemMaster).ThenInclude(i => i.ItemMetadataList).ThenInclude(m => m.ItemAlias)
            .Where(p => data.PoIds.Contains(p.Id))
            .ToListAsync().ConfigureAwait(false);

        if (pos.Count == 0)
            return Error.NotFound("General.NotFound", "PO(s) not found.");

        // A completed PO takes no more receipts until it is reopened.
        var closed = pos.Where(p => p.Status == PoHeaderStatus.Complete).Select(p => p.PoNumber).ToList();
        // One Complete PO fails the whole request, and no lines are returned for the other POs.
        if (closed.Count > 0)
            return Error.Conflict("General.Conflict", $"PO(s) closed: {string.Join(",", closed)}.");

        var lines = new List<ReceivingPoLine>();
        foreach (var po in pos)
        {
            // POs come in the order the query returned them, with each PO's lines sorted by line
            // number.
            foreach (var d in po.PoDetails.OrderBy(d => d.LineNumber))
            {
                // Received sums every receipt of the line, and PendingQty never goes below zero.
                // For example, 12 received of 10 expected gives IsReceived true and PendingQty 0.
                // Metadata without an alias yields an alias Id of 0 and an empty Value.
                var received = d.PoDetailReceipts.Sum(r => r.ReceivedQuantity);
                lines.Add(new ReceivingPoLine
                {
                    Id = d.Id,
                    PoNumber = po.PoNumber,
                    LineNumber = d.LineNumber,
                    PoCreatedDateTime = po.CreateDateTime?.ToString("MM/dd/yyyy"),
                    BolNumber = po.BolNumber,
                    IsReceived = received >= d.ExpectedQuantity,
                    ItemId = d.ItemMasterId,
                    ItemNumber = d.ItemMaster.ItemNumber,
                    ItemDescription = d.ItemMaster.ItemDescription ?? string.Empty,
                    ItemImageUrl = d.ItemMaster.ImageUrl ?? string.Empty,
                    RequireLotNumber = d.ItemMaster.RequireLotNumber,
                    PutawayZone = d.ItemMaster.PutawayZone?.Name ?? string.Empty,
                    PreferredLocation = d.ItemMaster.PreferredPutawayLocation?.Name ?? string.Empty,
                    ExpectedQty = d.ExpectedQuantity,
                    ReceivedQty = received,
                    PendingQty = Math.Max(0, d.ExpectedQuantity - received),
                    ItemAliases = d.ItemMaster.ItemMetadataList.Select(m => new FlatItemAlias
                    {
                        Id = m.ItemAliasId ?? 0,
                        Description = m.Description ?? string.Empty,
                        ItemId = m.ItemMasterId,
                        Value = m.ItemAlias is null ? string.Empty : m.ItemAlias.Value,
                        Quantity = m.Quantity
                    }).ToList()
                });
            }
        }

        return new ReceivingGetPoLinesResponse { PoLines = lines };
    }

    /// <inheritdoc />
    public async Task<ErrorOr<ReceivingGetPoLinesResponse>> ReopenPosAsync(int userId, ReceivingGetPoLinesModel data)
    {
        if (data?.PoIds == null || data.PoIds.Count == 0)
            return Error.Validation("General.Validation", "No PO(s) received.");

        // Loaded with tracking so the status changes are saved.
        var pos = await _db.PoHeaders.Include(p => p.PoDetails).ThenInclude(d => d.PoDetailReceipts)
            .Where(p => data.PoIds.Contains(p.Id)).ToListAsync().ConfigureAwait(false);
        if (pos.Count == 0)
            return Error.NotFound("General.NotFound", "PO(s) not found.");

        // As PoService.ReopenPosAsync: a completed PO goes back to in process, or available when
        // nothing was received on it.
        foreach (var po in pos.Where(p => p.Status == PoHeaderStatus.Complete))
            po.Status = po.PoDetails.Any(d => d.PoDetailReceipts.Any()) ? PoHeaderStatus.InProcess : PoHeaderStatus.Available;
        // Only Complete POs change; the others in the list keep their status.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The lines are then read by GetPoLinesAsync from the saved state. It refuses Complete
        // POs, and after this step none of the requested ones is Complete.
        return await GetPoLinesAsync(userId, data).ConfigureAwait(false);
    }

    // ---- scans ---------------------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<ErrorOr<List<ReceivingCart>>> GetAllAvailableCartsAsync(int userId)
    {
        // Only carts with at least one Receiving cart type are listed, ordered by label.
        var carts = await ReceivingCarts().OrderBy(c => c.Label).ToListAsync().ConfigureAwait(false);
        return carts.Select(ToReceivingCart).ToList();
    }

    /// <inheritdoc />
    public Task<ErrorOr<ReceivingCart>> CartVerifyAsync(int userId, string scanData) => VerifyCartAsync(scanData);

    /// <inheritdoc />
    public Task<ErrorOr<ReceivingCart>> CartVerifyBlindAsync(int userId, string scanData) => VerifyCartAsync(scanData);

    /// <inheritdoc />
    public async Task<ErrorOr<ReceivingLocation>> ReceivingLocationVerifyAsync(int userId, string scanData)
    {
        // In CynotiaFulfillment mode, PO receipts can be limited to the user's zones. In any other
        // mode, or with no settings, there is no limit.
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        // A missing user and a user with no group both return NotFound here.
        if (user?.UserGroup is null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        var zoneIds = await GetReceivingRestrictedZoneIdsAsync(user,
            settings?.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment).ConfigureAwait(false);
        return await VerifyReceivingLocationAsync(scanData, zoneIds).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<ReceivingLocation>> BlindReceivingLocationVerifyAsync(int userId, string scanData)
    {
        // Follows the same flow as ReceivingLocationVerifyAsync, but the group's blind-receiving
        // setting decides the limit. Here CynotiaFulfillment mode only narrows the zones to the
        // user's current facility.
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user?.UserGroup is null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        var zoneIds = await GetBlindReceivingRestrictedZoneIdsAsync(user,
            settings?.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment).ConfigureAwait(false);
        return await VerifyReceivingLocationAsync(scanData, zoneIds).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ReceivingLotVerifyResponse> LotVerifyAsync(int userId, string scanData)
    {
        // A blank scan is invalid. An unknown lot is still valid and is flagged NewlyTrackedLot.
        var lotNumber = scanData.NormalizeScan() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(lotNumber))
            return new ReceivingLotVerifyResponse { LotNumberIsValid = false };

        // Matched without regard to case, as the commits do before creating a lot.
        var lot = await _db.Lots.AsNoTracking()
            .FirstOrDefaultAsync(l => l.LotNumber.ToUpper() == lotNumber.ToUpper()).ConfigureAwait(false);
        if (lot is null)
            return new ReceivingLotVerifyResponse { LotNumberIsValid = true, NewlyTrackedLot = true };

        // ItemQty totals the lot over all inventory rows in every location. Dates use MM/dd/yyyy,
        // and the expiration is an empty string when the lot has none.
        return new ReceivingLotVerifyResponse
        {
            LotNumberIsValid = true,
            Lot = new ReceivingLot
            {
                Id = lot.Id,
                ItemQty = await _db.Inventories.Where(i => i.LotId == lot.Id).SumAsync(i => i.Quantity).ConfigureAwait(false),
                LotNumber = lot.LotNumber,
                LotCreatedDateTime = $"{lot.CreatedDateTime:MM/dd/yyyy}",
                LotExpirationDateTime = lot.ExpirationDate.HasValue ? $"{lot.ExpirationDate:MM/dd/yyyy}" : string.Empty
            }
        };
    }

    /// <inheritdoc />
    public async Task<ErrorOr<BlindReceivingItemVerifyResponse>> ItemVerifyAsync(int userId, string data)
    {
        var scan = data.NormalizeScan() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(scan))
            return Error.Validation("General.Validation", "No data received.");

        // The item number first, then an alias (whose quantity is the units per scan).
        var quantity = 1;
        // Only active items match, by item number in any casing.
        var item = await _db.ItemMasters.AsNoTracking()
            .FirstOrDefaultAsync(i => i.IsActive && i.ItemNumber.ToUpper() == scan.ToUpper()).ConfigureAwait(false);
        if (item is null)
        {
            // An alias on an active item is tried next. Its metadata quantity becomes the units
            // per scan, with zero or less read as 1: an alias with quantity 12 reports 12, and an
            // item number reports 1.
            var meta = await _db.ItemMetadata.AsNoTracking().Include(m => m.ItemMaster)
                .FirstOrDefaultAsync(m => m.ItemAlias != null && m.ItemAlias.Value.ToUpper() == scan.ToUpper() &&
                                          m.ItemMaster.IsActive).ConfigureAwait(false);
            item = meta?.ItemMaster;
            quantity = meta is null || meta.Quantity <= 0 ? 1 : meta.Quantity;
        }

        if (item is null)
            return Error.NotFound("General.NotFound", "Item not found.");

        return new BlindReceivingItemVerifyResponse
        {
            ItemId = item.Id,
            ItemNumber = item.ItemNumber,
            ItemDescription = item.ItemDescription ?? string.Empty,
            ItemImageUrl = item.ImageUrl ?? string.Empty,
            RequireLotNumber = item.RequireLotNumber,
            Quantity = quantity
        };
    }

    // ---- putaway -------------------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<PutawaySuggestedLocation>>> GetAllSuggestedPutawayLocationsAsync(int userId, int itemId)
    {
        // The zone limit is resolved first, so a missing user or group fails before the item
        // lookup.
        var restricted = await PutawayZonesForUserAsync(userId).ConfigureAwait(false);
        if (restricted.IsError)
            return restricted.Errors;

        var item = await _db.ItemMasters.AsNoTracking()
            .Include(i => i.HomeLocation).ThenInclude(l => l!.Zone)
            .Include(i => i.PreferredPutawayLocation).ThenInclude(l => l!.Zone)
            .Include(i => i.DedicatedLocations).ThenInclude(l => l.Zone)
            .FirstOrDefaultAsync(i => i.Id == itemId).ConfigureAwait(false);
        if (item is null)
            return Error.NotFound("General.NotFound", "Item not found.");

        // Only positive quantities in a location count as existing stock of the item.
        var existing = await _db.Inventories.AsNoTracking().Include(i => i.Location).ThenInclude(l => l!.Zone)
            .Where(i => i.ItemMasterId == itemId && i.LocationId != null && i.Quantity > 0)
            .ToListAsync().ConfigureAwait(false);

        // Home first, then dedicated, locations already holding the item, and the preferred
        // putaway location; a location is listed once, under its first kind.
        var candidates = new List<(Location Loc, PutawayLocType Type)>();
        // The order of adding sets both the rank and the kind shown. A home location that also
        // holds stock is shown as Home, and its stock appears in its Quantity.
        if (item.HomeLocation != null) candidates.Add((item.HomeLocation, PutawayLocType.Home));
        candidates.AddRange(item.DedicatedLocations.OrderBy(l => l.PutawaySequence).Select(l => (l, PutawayLocType.Dedicated)));
        // A location holding two rows of the item, for example two lots, appears twice here, and
        // DistinctBy folds it into one entry.
        candidates.AddRange(existing.Select(i => i.Location!).OrderBy(l => l.PutawaySequence).Select(l => (l, PutawayLocType.Existing)));
        if (item.PreferredPutawayLocation != null) candidates.Add((item.PreferredPutawayLocation, PutawayLocType.PreferredPutaway));

        // Quantity per location sums the item's positive rows, so lots of 4 and 6 in one location
        // show 10. Candidates with no stock get 0.
        var quantities = existing.GroupBy(i => i.LocationId!.Value).ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));
        // The zone filter runs before DistinctBy, so a location outside the user's zones is
        // dropped under every kind.
        return candidates
            .Where(c => InZones(restricted.Value, c.Loc.ZoneId))
            .DistinctBy(c => c.Loc.Id)
            .Select(c => ToSuggestion(c.Loc, c.Type, quantities.GetValueOrDefault(c.Loc.Id)))
            .ToList();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<IEnumerable<PutawaySuggestedLocation>>> GetEmptyPutawayLocationsAsync(int userId, PutawayGetEmptyLocs data)
    {
        if (data == null)
            return Error.Validation("General.Validation", "No data received.");

        var restricted = await PutawayZonesForUserAsync(userId).ConfigureAwait(false);
        if (restricted.IsError)
            return restricted.Errors;

        var item = await _db.ItemMasters.AsNoTracking().Include(i => i.PreferredPutawayLocation)
            .FirstOrDefaultAsync(i => i.Id == data.ItemId).ConfigureAwait(false);
        if (item is null)
            return Error.NotFound("General.NotFound", "Item not found.");

        // preferred: the item's putaway zone (else its preferred location's zone); zone: the zone
        // asked for; proximity: the zone of the location asked for, nearest putaway sequence first.
        int? zoneId;
        // Stays 0 unless proximity is chosen.
        var nearSequence = 0;
        switch (data.SelectionType)
        {
            case PutawayEmptyLocSelectionType.zone:
                // Used as given; a null ZoneId ends in the validation error below.
                zoneId = data.ZoneId;
                break;
            case PutawayEmptyLocSelectionType.proximity:
                // The reference location is matched by exact name through the database comparison,
                // unlike the scan lookups, which upper-case both sides.
                var near = await _db.Locations.AsNoTracking()
                    .FirstOrDefaultAsync(l => l.Name == data.LocationName).ConfigureAwait(false);
                if (near is null)
                    return Error.NotFound("General.NotFound", "Location not found.");
                zoneId = near.ZoneId;
                nearSequence = near.PutawaySequence;
                break;
            default:
                // Reached by every selection type other than zone and proximity.
                zoneId = item.PutawayZoneId ?? item.PreferredPutawayLocation?.ZoneId;
                break;
        }

        if (zoneId is null)
            return Error.Validation("General.Validation", "No putaway zone to search.");

        // A location counts as empty when none of its inventory rows holds a positive quantity,
        // and only storable location types qualify.
        var empty = await _db.Locations.AsNoTracking().Include(l => l.Zone)
            .Where(l => l.ZoneId == zoneId && StorableTypes.Contains(l.LocType) &&
                        !l.Inventories.Any(i => i.Quantity > 0))
            .ToListAsync().ConfigureAwait(false);

        // Proximity ranks by distance in putaway sequence, with ties broken by name. With a
        // reference at 50, locations at 48 and 52 (distance 2) come before 55. The reference
        // location itself, if empty, comes first at distance 0.
        var ordered = data.SelectionType == PutawayEmptyLocSelectionType.proximity
            ? empty.OrderBy(l => Math.Abs(l.PutawaySequence - nearSequence)).ThenBy(l => l.Name)
            : empty.OrderBy(l => l.PutawaySequence).ThenBy(l => l.Name);

        // The zone limit is applied after ordering. A searched zone outside the user's zones gives
        // an empty list, not an error.
        return ordered.Where(l => InZones(restricted.Value, l.ZoneId))
            .Select(l => ToSuggestion(l, PutawayLocType.Empty, 0))
            .ToList();
    }

    /// <inheritdoc />
    public async Task<ErrorOr<PutawaySuggestedLocation>> PutawayLocationsVerifyAsync(int userId, string locationName)
    {
        var restricted = await PutawayZonesForUserAsync(userId).ConfigureAwait(false);
        if (restricted.IsError)
            return restricted.Errors;

        var name = locationName.NormalizeScan() ?? string.Empty;
        var location = await _db.Locations.AsNoTracking().Include(l => l.Zone).Include(l => l.Inventories)
            .FirstOrDefaultAsync(l => l.Name.ToUpper() == name.ToUpper()).ConfigureAwait(false);
        if (location is null)
            return Error.NotFound("General.NotFound", "Location not found.");

        // A location outside the user's zones returns a Conflict rather than a suggestion.
        if (!InZones(restricted.Value, location.ZoneId))
            return Error.Conflict("General.Conflict", "Cannot complete Putaway due to zone restriction.");

        // Sums the inventory of every item at the location, not only the item being put away.
        // Above zero the location is shown as Existing.
        var qty = location.Inventories.Sum(i => i.Quantity);
        return ToSuggestion(location, qty > 0 ? PutawayLocType.Existing : PutawayLocType.Empty, qty);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<string>> RecordPutawayProblemReceiptAsync(int userId, int deviceId, PutawayRecordProblemReceiptRequest data)
    {
        if (data == null)
            return Error.Validation("General.Validation", "No data received.");

        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");

        // Read without tracking because only its values are copied into the history row.
        var receipt = await _db.PoDetailReceipts.AsNoTracking()
            .Include(r => r.ReceivedCart)
            .Include(r => r.PoDetail).ThenInclude(d => d.PoHeader)
            .Include(r => r.PoDetail).ThenInclude(d => d.ItemMaster)
            .FirstOrDefaultAsync(r => r.Id == data.ReceiptId).ConfigureAwait(false);
        if (receipt is null)
            return Error.NotFound("General.NotFound", "Receipt not found.");

        // A missing device is tolerated, and the log then records an empty device name.
        var device = await _db.Devices.AsNoTracking().FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

        // The problem is recorded in the history for the office to resolve; the receipt itself
        // is left as it is.
        _db.HistoryLogs.Add(new HistoryLog
        {
            PoNumber = receipt.PoDetail.PoHeader.PoNumber,
            BolNumber = receipt.PoDetail.PoHeader.BolNumber,
            ItemNumber = receipt.PoDetail.ItemMaster.ItemNumber,
            ItemDescription = receipt.PoDetail.ItemMaster.ItemDescription ?? string.Empty,
            Qty1 = data.Qty.ToString(),
            Lot = receipt.LotNumber,
            CartLabel = receipt.ReceivedCart?.Label,
            User = user.UserName,
            Device = device?.Name ?? string.Empty,
            Type = HistoryLogRecordType.ReportedReceivingError,
            RecordDateTime = DateTime.UtcNow,
            Attributes = data.Reason
        });
        // Saves only the new history row.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return "Problem receipt recorded.";
    }

    // ---- helpers the pieces call ---------------------------------------------------------------

    /// <summary>
    /// Zones a blind receipt may go to: with RestrictReceiptsByZone, the user's zones (only those of
    /// the user's current facility when currentZoneOnly); empty means no limit.
    /// </summary>
    private async Task<int[]> GetBlindReceivingRestrictedZoneIdsAsync(User user, bool currentZoneOnly)
    {
        // A missing group, or the setting not true, means no limit.
        if (user.UserGroup?.ReceivingBlindSettings.RestrictReceiptsByZone != true)
            return [];
        return await UserZoneIdsAsync(user.Id, currentZoneOnly ? user.CurrentFacilityId : null).ConfigureAwait(false);
    }

    /// <summary>
    /// Zones a PO receipt may go to: only when restrictPoAndZone, and then with
    /// RestrictReceiptsByZone the user's zones; empty means no limit.
    /// </summary>
    private async Task<int[]> GetReceivingRestrictedZoneIdsAsync(User user, bool restrictPoAndZone)
    {
        // Callers in this class pass true only in CynotiaFulfillment mode, so in other modes PO
        // receipts are unlimited whatever the group setting.
        if (!restrictPoAndZone || user.UserGroup?.ReceivingSettings.RestrictReceiptsByZone != true)
            return [];
        return await UserZoneIdsAsync(user.Id, null).ConfigureAwait(false);
    }

    /// <summary>
    /// Zones a putaway may go to: with RestrictPutawaysByZone, the user's zones (only those of the
    /// user's current facility in host mode); empty means no limit.
    /// </summary>
    private async Task<int[]> GetPutawayRestrictedZoneIdsAsync(User user, bool isHost)
    {
        // In host mode the zones are narrowed to the user's current facility; in other modes zones
        // of every facility count.
        if (user.UserGroup?.ReceivingPutawaySettings.RestrictPutawaysByZone != true)
            return [];
        return await UserZoneIdsAsync(user.Id, isHost ? user.CurrentFacilityId : null).ConfigureAwait(false);
    }

    /// <summary>
    /// True when there is no limit, or every given location (null ids are skipped) lies in one of
    /// the zones. An unknown location id is not in any zone.
    /// </summary>
    private async Task<bool> AllLocationsInZonesAsync(int[] zoneIds, IEnumerable<int?> locationIds)
    {
        if (zoneIds.Length == 0)
            return true;

        // Ids are de-duplicated so the count of matches can be compared with them. Three ids with
        // two inside the zones give 2 against 3, which is false. A location with no zone never
        // counts.
        var ids = locationIds.Where(id => id.HasValue).Select(id => id!.Value).Distinct().ToArray();
        if (ids.Length == 0)
            return true;

        var inZones = await _db.Locations.AsNoTracking()
            .CountAsync(l => ids.Contains(l.Id) && l.ZoneId != null && zoneIds.Contains(l.ZoneId.Value))
            .ConfigureAwait(false);
        return inZones == ids.Length;
    }

    /// <summary>The host's view of a location (Uids, as InventoryManagementService sends them); empty when none.</summary>
    private async Task<InventoryPosition> BuildInventoryPositionAsync(int? locationId)
    {
        // A null or unknown id gives an empty position instead of an error.
        if (locationId is null)
            return new InventoryPosition();

        var location = await _db.Locations.AsNoTracking().Include(l => l.Zone).Include(l => l.Facility)
            .FirstOrDefaultAsync(l => l.Id == locationId).ConfigureAwait(false);
        if (location is null)
            return new InventoryPosition();

        // LocationId and ZoneId carry Uid values, and FacilityId is the location's own FacilityId.
        return new InventoryPosition
        {
            LocationName = location.Name,
            LocationId = location.Uid,
            ZoneName = location.Zone?.Name,
            ZoneId = location.Zone?.Uid,
            FacilityName = location.Facility?.Name,
            FacilityId = location.FacilityId,
        };
    }

    /// <summary>Ordered quantity per item on orders not yet complete.</summary>
    private async Task<Dictionary<int, int>> GetOpenOrderSumsAsync(HashSet<int> itemIds)
    {
        // Orders in any status other than Complete count. Items with no such order are absent from
        // the dictionary, so a lookup needs a default of 0.
        return await _db.OrderDetails.AsNoTracking()
            .Where(od => itemIds.Contains(od.ItemMasterId) && od.OrderHeader.OrderStatus != LegacyOrderStatus.Complete)
            .GroupBy(od => od.ItemMasterId)
            .Select(g => new { g.Key, Qty = g.Sum(od => od.Quantity) })
            .ToDictionaryAsync(x => x.Key, x => x.Qty).ConfigureAwait(false);
    }

    /// <summary>On hand per item, and the part of it in hold locations.</summary>
    private async Task<Dictionary<int, InventoryAggregateInfo>> GetInventorySumsAsync(HashSet<int> itemIds)
    {
        // OnHand includes every row of the item, and OnHold is the part in Hold locations. OnHand
        // 30 with 5 in a hold location gives OnHandQty 30 and OnHoldQty 5. Rows with no location
        // count only toward OnHand.
        return await _db.Inventories.AsNoTracking()
            .Where(i => itemIds.Contains(i.ItemMasterId))
            .GroupBy(i => i.ItemMasterId)
            .Select(g => new
            {
                g.Key,
                OnHand = g.Sum(i => i.Quantity),
                OnHold = g.Sum(i => i.Location != null && i.Location.LocType == LocationType.Hold ? i.Quantity : 0)
            })
            .ToDictionaryAsync(x => x.Key, x => new InventoryAggregateInfo { OnHandQty = x.OnHand, OnHoldQty = x.OnHold })
            .ConfigureAwait(false);
    }

    /// <summary>Receipts of one item on one cart, compartment and lot share a worklist row.</summary>
    private string CreatePutawayGroupingKey(PoDetailReceipt receipt, StringBuilder key)
    {
        // The caller's StringBuilder is reused, so it is cleared first. Null ids append nothing
        // and lot numbers are upper-cased. Item 7 on cart 3 with no compartment and lot "ab1"
        // gives "7|3||AB1", the same key as lot "AB1". PoDetail must be loaded.
        key.Clear();
        key.Append(receipt.PoDetail.ItemMasterId).Append('|')
           .Append(receipt.ReceivedCartId).Append('|')
           .Append(receipt.ReceivedCartCompartmentId).Append('|')
           .Append(receipt.LotNumber?.ToUpper());
        return key.ToString();
    }

    /// <summary>
    /// Zone ids assigned to the user. A null facilityId returns zones of every facility; otherwise
    /// only zones whose facility matches are returned.
    /// </summary>
    private async Task<int[]> UserZoneIdsAsync(int userId, Guid? facilityId)
    {
        return await _db.UserZones.AsNoTracking()
            .Where(uz => uz.UserId == userId && (facilityId == null || uz.Zone.FacilityId == facilityId))
            .Select(uz => uz.ZoneId)
            .ToArrayAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Resolves a user id into the putaway zone limit, turning a missing user or group into errors.
    /// CynotiaFulfillment mode narrows the zones to the user's current facility.
    /// </summary>
    private async Task<ErrorOr<int[]>> PutawayZonesForUserAsync(int userId)
    {
        var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        var user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        return await GetPutawayRestrictedZoneIdsAsync(user,
            settings?.PerformOrderOperationsFrom == TabletAppType.CynotiaFulfillment).ConfigureAwait(false);
    }

    /// <summary>
    /// An empty list means no limit. Otherwise a location with no zone lies outside every zone.
    /// </summary>
    private static bool InZones(int[] zoneIds, int? zoneId) =>
        zoneIds.Length == 0 || (zoneId != null && zoneIds.Contains(zoneId.Value));

    /// <summary>
    /// LocType holds the name of the suggestion kind, not the location's own type.
    /// </summary>
    private static PutawaySuggestedLocation ToSuggestion(Location l, PutawayLocType type, int qty) => new()
    {
        LocationId = l.Id,
        LocationName = l.Name,
        ZoneName = l.Zone?.Name ?? string.Empty,
        LocType = type.ToString(),
        PutawaySequence = l.PutawaySequence,
        Quantity = qty
    };

    /// <summary>
    /// Compartments are included so that ToReceivingCart can list them.
    /// </summary>
    private IQueryable<Cart> ReceivingCarts() => _db.Carts.AsNoTracking()
        .Include(c => c.CartTypes).ThenInclude(t => t.CartCompartments)
        .Where(c => c.CartTypes.Any(t => t.Purpose == CartTypePurpose.Receiving));

    /// <summary>
    /// Compartments of all the cart's loaded types are merged into one list ordered by Sequence.
    /// </summary>
    private static ReceivingCart ToReceivingCart(Cart cart) => new()
    {
        Id = cart.Id,
        Name = cart.Label,
        Compartments = cart.CartTypes.SelectMany(t => t.CartCompartments).OrderBy(c => c.Sequence)
            .Select(c => new ReceivingCartCompartment { Id = c.Id, Name = c.CompartmentName }).ToList()
    };

    /// <summary>
    /// Used for both the PO and blind cart checks: a label match in any casing, limited to
    /// receiving carts.
    /// </summary>
    private async Task<ErrorOr<ReceivingCart>> VerifyCartAsync(string scanData)
    {
        var label = scanData.NormalizeScan() ?? string.Empty;
        var cart = await ReceivingCarts().FirstOrDefaultAsync(c => c.Label.ToUpper() == label.ToUpper()).ConfigureAwait(false);
        if (cart is null)
            return Error.NotFound("General.NotFound", "Cart not found.");
        return ToReceivingCart(cart);
    }

    /// <summary>
    /// Finds a scanned location in any casing and applies the given zone limit, where an empty
    /// array means any zone.
    /// </summary>
    private async Task<ErrorOr<ReceivingLocation>> VerifyReceivingLocationAsync(string scanData, int[] zoneIds)
    {
        var name = scanData.NormalizeScan() ?? string.Empty;
        var location = await _db.Locations.AsNoTracking().Include(l => l.Zone)
            .FirstOrDefaultAsync(l => l.Name.ToUpper() == name.ToUpper()).ConfigureAwait(false);
        if (location is null)
            return Error.NotFound("General.NotFound", "Location not found.");
        if (!InZones(zoneIds, location.ZoneId))
            return Error.Conflict("General.Conflict", "Cannot receive due to zone restriction.");

        // LocationType is the enum name of the location's own type.
        return new ReceivingLocation
        {
            Id = location.Id,
            Name = location.Name,
            ZoneName = location.Zone?.Name ?? string.Empty,
            LocationType = location.LocType.ToString()
        };
    }
}
