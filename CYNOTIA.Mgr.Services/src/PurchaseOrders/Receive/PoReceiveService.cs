/*
 * Validates an incoming received purchase order, looks up its destination, client, facility and
 * items, and then adds the PO header along with one detail and one receipt per line, all written
 * by a single SaveChangesAsync. For a location destination the same pass also finds or creates
 * lots and inventory rows, adds the received quantity and writes a putaway. Every check returns
 * its error before the save, so this method saves nothing on a failed request; a new cart is
 * tracked before the later checks run. Host triggers fire only after the save succeeds: Receive
 * for each line, then Putaway where a line has a putaway, then Complete once. The result carries
 * the ids that the save generated.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.PurchaseOrders.Receive.Models;

namespace CYNOTIA.Mgr.Services.PurchaseOrders.Receive;

#pragma warning disable CS0618 // PoHeader, PoDetail, PoDetailReceipt, Putaway and Cart are the receiving model in use
/// <summary>
/// Default implementation of IPoReceiveService: creates the PO and records it as received in one
/// save. Into a location the stock is posted and a putaway written (PO complete); onto a cart the
/// receipts wait for putaway.
/// </summary>
public class PoReceiveService : IPoReceiveService
{
    /// <summary>
    /// Upper bound on PoNumber length: a 26-character number returns PoNumberTooLong(25) before any
    /// query runs.
    /// </summary>
    private const int MaxPoNumberLength = 25;         // ImportPo.PoNumber [MaxLength(25)]
    private const int MaxLineDescriptionLength = 250; // PoDetailConfiguration LineDescription
    /// <summary>
    /// Earliest date accepted in any incoming date field. 1753-01-01 is the lower bound of SQL
    /// Server's datetime type, so an earlier value such as DateTime.MinValue is rejected here.
    /// </summary>
    private static readonly DateTime MinSqlDate = new(1753, 1, 1);
    /// <summary>
    /// Only these location types can take stock directly; a location of any other LocationType
    /// returns LocationTypeNotStorable.
    /// </summary>
    private static readonly LocationType[] StorableTypes =
        [LocationType.Pick, LocationType.Reserve, LocationType.Hold, LocationType.BackStock, LocationType.Replenish];

    private readonly ManagerContext _db;

    public PoReceiveService(ManagerContext db)
    {
        _db = db;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<AddReceivedPoResult>> ReceiveAsync(AddReceivedPo data, AddReceivedPoConfig config, string receivedBy, PoReceiveHostTriggers hostTriggers, CancellationToken cancellationToken = default)
    {
        // Checks run from request shape, to per-line values, to database lookups. The first
        // failure is returned and nothing after it runs.
        if (data == null)
            return PoReceiveErrors.DataRequired;
        if (string.IsNullOrWhiteSpace(data.PoNumber))
            return PoReceiveErrors.PoNumberRequired;
        if (data.PoNumber.Length > MaxPoNumberLength)
            return PoReceiveErrors.PoNumberTooLong(MaxPoNumberLength);
        if (data.PoLines == null || data.PoLines.Count == 0)
            return PoReceiveErrors.LinesRequired;

        // Exactly one destination must be named. Both set, or both blank or whitespace, returns
        // DestinationRequired.
        var toLocation = !string.IsNullOrWhiteSpace(data.Destination?.LocationName);
        var toCart = !string.IsNullOrWhiteSpace(data.Destination?.CartLabel);
        if (toLocation == toCart)
            return PoReceiveErrors.DestinationRequired;

        // Header dates are checked in a loop so the error names the field. For example, a
        // createDateTime of 1700-01-01 returns DateTimeOutOfRange("createDateTime"); a null date
        // passes.
        foreach (var (value, name) in new[] { (data.CreateDateTime, "createDateTime"), (data.ExpectedDateTime, "expectedDateTime"), (data.CustomField5, "customField5") })
        {
            if (value.HasValue && value.Value < MinSqlDate)
                return PoReceiveErrors.DateTimeOutOfRange(name);
        }

        var duplicates = data.PoLines.GroupBy(l => l.LineNumber).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
        if (duplicates.Count > 0)
            return PoReceiveErrors.DuplicateLineNumbers(string.Join(", ", duplicates));

        foreach (var line in data.PoLines)
        {
            if (string.IsNullOrWhiteSpace(line.ItemNumber))
                return PoReceiveErrors.ItemNumberRequired(line.LineNumber);
            if (line.ExpectedQuantity < 0)
                return PoReceiveErrors.NegativeExpectedQuantity(line.LineNumber);
            // A missing ReceivedQuantity means the whole expected quantity was received. The same
            // fallback is applied again when the detail rows are built, so the two places must
            // stay in step.
            var received = line.ReceivedQuantity ?? line.ExpectedQuantity;
            // Zero is rejected, so a line with ExpectedQuantity 0 and no ReceivedQuantity fails
            // here.
            if (received <= 0)
                return PoReceiveErrors.ReceivedQuantityInvalid(line.LineNumber);
            // Over-receiving passes only when config is present and opts in. With a null config,
            // receiving 12 against 10 expected returns OverReceivingNotAllowed(line, 12, 10).
            if (!(config?.AllowOverReceiving ?? false) && received > line.ExpectedQuantity)
                return PoReceiveErrors.OverReceivingNotAllowed(line.LineNumber, received, line.ExpectedQuantity);
            if (line.LineDescription != null && line.LineDescription.Length > MaxLineDescriptionLength)
                return PoReceiveErrors.LineDescriptionTooLong(line.LineNumber, MaxLineDescriptionLength);
            // Line-level dates share one error that names the line, for example "poLines[4]".
            if ((line.LotExpirationDateTime.HasValue && line.LotExpirationDateTime.Value < MinSqlDate)
                || (line.CustomField5.HasValue && line.CustomField5.Value < MinSqlDate))
                return PoReceiveErrors.DateTimeOutOfRange($"poLines[{line.LineNumber}]");
        }

        Location? location = null;
        Cart? cart = null;
        if (toLocation)
        {
            var name = data.Destination!.LocationName!;
            // A location named UNKNOWN, in any casing, is refused before the lookup.
            if (string.Equals(name, "UNKNOWN", StringComparison.OrdinalIgnoreCase))
                return PoReceiveErrors.UnknownLocationDisallowed;
            // Zone and Facility are loaded now because the trigger payloads built after the save
            // read them from this same instance.
            location = await _db.Locations.Include(l => l.Zone).Include(l => l.Facility)
                .FirstOrDefaultAsync(l => l.Name == name, cancellationToken).ConfigureAwait(false);
            if (location == null)
                return PoReceiveErrors.LocationNotFound(name);
            if (!StorableTypes.Contains(location.LocType))
                return PoReceiveErrors.LocationTypeNotStorable(location.Name, location.LocType);
        }
        else
        {
            var label = data.Destination!.CartLabel!;
            // When no cart has this label, a new one is tracked here. It is saved only with the
            // rest of the PO, so if a later check fails this method never saves it.
            cart = await _db.Carts.FirstOrDefaultAsync(c => c.Label == label, cancellationToken).ConfigureAwait(false);
            if (cart == null)
            {
                // The cart is provisioned when it doesn't exist yet (AddReceivedPoDestination.CartLabel).
                cart = new Cart { Label = label, StagingLocation = string.Empty };
                _db.Carts.Add(cart);
            }
        }

        Client? client = null;
        if (!string.IsNullOrWhiteSpace(data.Client))
        {
            // A client name that is given but not found is an error; a blank name leaves ClientId
            // null.
            client = await _db.Clients.FirstOrDefaultAsync(c => c.ClientName == data.Client, cancellationToken).ConfigureAwait(false);
            if (client == null)
                return PoReceiveErrors.ClientNotFound(data.Client);
        }

        Facility? facility = null;
        if (!string.IsNullOrWhiteSpace(data.FacilityName))
        {
            // Only active facilities match, so an inactive facility yields FacilityNotFound.
            facility = await _db.Facilities.FirstOrDefaultAsync(f => f.Name == data.FacilityName && f.IsActive, cancellationToken).ConfigureAwait(false);
            if (facility == null)
                return PoReceiveErrors.FacilityNotFound(data.FacilityName);
        }

        // PO numbers must be new. Only the id is fetched, so it can be put in the error.
        var existingPo = await _db.PoHeaders.Where(p => p.PoNumber == data.PoNumber)
            .Select(p => new { p.Id }).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (existingPo != null)
            return PoReceiveErrors.PoNumberAlreadyExists(data.PoNumber, existingPo.Id);

        var externalId = data.ExternalId;
        if (!string.IsNullOrWhiteSpace(externalId))
        {
            // A host id already used by another PO is rejected when RejectDuplicateExternalId is
            // set. Otherwise it is dropped, and the new header is saved with a null HostId while
            // the PO is still received.
            var sameHost = await _db.PoHeaders.Where(p => p.HostId == externalId)
                .Select(p => p.PoNumber).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (sameHost != null)
            {
                if (config?.RejectDuplicateExternalId ?? false)
                    return PoReceiveErrors.ExternalIdAlreadyExists(externalId, sameHost);
                externalId = null;
            }
        }

        // Items are fetched once into a dictionary keyed by item number, and every later step
        // indexes it with the line's ItemNumber.
        var itemNumbers = data.PoLines.Select(l => l.ItemNumber).Distinct().ToList();
        var items = await _db.ItemMasters.Where(i => itemNumbers.Contains(i.ItemNumber))
            .Select(i => new ReceiveItemInfo
            {
                ItemNumber = i.ItemNumber,
                Id = i.Id,
                Uid = i.Uid,
                ItemDescription = i.ItemDescription,
                RequireLotNumber = i.RequireLotNumber,
                RequireProductionDate = i.RequireProductionDate,
                IsActive = i.IsActive,
                NonInventoryItem = i.NonInventoryItem
            })
            .ToDictionaryAsync(i => i.ItemNumber, cancellationToken).ConfigureAwait(false);

        // Item numbers not found are checked against alias values so that an alias gets its own
        // error. If any missing number is an alias, only the aliases are listed.
        var missing = itemNumbers.Where(n => !items.ContainsKey(n)).ToList();
        if (missing.Count > 0)
        {
            var aliases = await _db.ItemAliases.Where(a => missing.Contains(a.Value))
                .Select(a => a.Value).ToListAsync(cancellationToken).ConfigureAwait(false);
            if (aliases.Count > 0)
                return PoReceiveErrors.ItemsAreAliases(string.Join(", ", aliases));
            return PoReceiveErrors.ItemsNotFound(string.Join(", ", missing));
        }

        var inactive = items.Values.Where(i => !i.IsActive).Select(i => i.ItemNumber).ToList();
        if (inactive.Count > 0)
            return PoReceiveErrors.ItemsInactive(string.Join(", ", inactive));

        // Non-inventory items may go onto a cart but are not posted into a location.
        if (toLocation)
        {
            var nonStock = items.Values.Where(i => i.NonInventoryItem).Select(i => i.ItemNumber).ToList();
            if (nonStock.Count > 0)
                return PoReceiveErrors.ItemsNotStockable(string.Join(", ", nonStock));
        }

        foreach (var line in data.PoLines)
        {
            // A lot number is required only for items flagged RequireLotNumber; blank or
            // whitespace counts as missing.
            if (items[line.ItemNumber].RequireLotNumber && string.IsNullOrWhiteSpace(line.LotNumber))
                return PoReceiveErrors.LotNumberRequired(line.LineNumber, line.ItemNumber);
        }

        if (location != null)
        {
            // Checks the location's own rules against what it already holds (positive quantities
            // only) plus everything on this PO. For example, a location holding item A that
            // receives item B, with MultipleItems off, counts 2 distinct item ids and is rejected.
            var stored = await _db.Inventories.Where(i => i.LocationId == location.Id && i.Quantity > 0)
                .Select(i => new { i.ItemMasterId, LotNumber = i.Lot != null ? i.Lot.LotNumber : null })
                .ToListAsync(cancellationToken).ConfigureAwait(false);
            var itemIds = stored.Select(s => s.ItemMasterId).Concat(data.PoLines.Select(l => items[l.ItemNumber].Id)).Distinct().Count();
            if (!location.MultipleItems && itemIds > 1)
                return PoReceiveErrors.LocationMultipleItemsDisabled(location.Name);
            // Blank lot numbers count as no lot and are left out of the count. A location holding
            // lot L1 that receives L2, with AllowMultipleLots off, counts 2 and is rejected.
            var lots = stored.Select(s => s.LotNumber).Concat(data.PoLines.Select(l => string.IsNullOrWhiteSpace(l.LotNumber) ? null : l.LotNumber))
                .Where(l => l != null).Distinct().Count();
            if (!location.AllowMultipleLots && lots > 1)
                return PoReceiveErrors.LocationMultipleLotsDisabled(location.Name);
        }

        // A blank or unknown receivedBy leaves every user id below null instead of failing.
        var receivedUser = string.IsNullOrWhiteSpace(receivedBy) ? null
            : await _db.Users.FirstOrDefaultAsync(u => u.UserName == receivedBy, cancellationToken).ConfigureAwait(false);
        // One timestamp is shared by every row written for this PO.
        var now = DateTime.UtcNow;

        // The header is Complete for a location, because stock is posted and put away in the same
        // save, and Received for a cart, where it waits for putaway. The facility comes from
        // FacilityName when that is given, else from the location.
        var header = new PoHeader
        {
            PoNumber = data.PoNumber,
            PoType = data.PoType,
            Status = toLocation ? PoHeaderStatus.Complete : PoHeaderStatus.Received,
            BolNumber = data.BolNumber,
            VendorName = data.VendorName,
            HostId = externalId,
            FacilityId = facility?.Id ?? location?.FacilityId,
            ClientId = client?.Id,
            CreateDateTime = data.CreateDateTime ?? now,
            ExpectedDateTime = data.ExpectedDateTime,
            CustomField1 = data.CustomField1,
            CustomField2 = data.CustomField2,
            CustomField3 = data.CustomField3,
            CustomField4 = data.CustomField4,
            CustomField5 = data.CustomField5
        };
        _db.PoHeaders.Add(header);

        // Holds the lots found or created in this request, keyed by lot number. Two lines with the
        // same new lot then share one Lot entity instead of adding it twice.
        var lotCache = new Dictionary<string, Lot>();
        // Keeps each line's entities so their generated ids and the trigger data can be read after
        // the save.
        var created = new List<(AddReceivedPoLine Line, PoDetail Detail, PoDetailReceipt Receipt, Putaway? Putaway, int Qty)>();
        foreach (var line in data.PoLines)
        {
            var item = items[line.ItemNumber];
            var qty = line.ReceivedQuantity ?? line.ExpectedQuantity;
            // For a location every line is Complete. For a cart a line is Received when the
            // quantity meets the expected one and Partial when it falls short, so 8 of 10 is
            // Partial.
            var detail = new PoDetail
            {
                PoHeader = header,
                LineNumber = line.LineNumber,
                ExpectedQuantity = line.ExpectedQuantity,
                LineDescription = line.LineDescription,
                UOM = line.UOM,
                Value = line.Value,
                HostId = line.ExternalId,
                ItemMasterId = item.Id,
                Status = toLocation ? PoDetailStatus.Complete : qty >= line.ExpectedQuantity ? PoDetailStatus.Received : PoDetailStatus.Partial,
                CustomField1 = line.CustomField1,
                CustomField2 = line.CustomField2,
                CustomField3 = line.CustomField3,
                CustomField4 = line.CustomField4,
                CustomField5 = line.CustomField5
            };
            // A location receipt is already put away, while a cart receipt stays Received until
            // putaway. Only one of ReceivedLocation and ReceivedCart is non-null.
            var receipt = new PoDetailReceipt
            {
                PoDetail = detail,
                Status = toLocation ? PoDetailReceiptStatus.Putaway : PoDetailReceiptStatus.Received,
                LotNumber = line.LotNumber,
                SerialNumber = line.SerialNumber,
                ReceivedQuantity = qty,
                IsActive = true,
                UOM = line.UOM,
                ReceivedDateTime = now,
                ReceivedLocation = location,
                ReceivedCart = cart,
                ReceivedUserId = receivedUser?.Id
            };
            _db.PoDetails.Add(detail);
            _db.PoDetailReceipts.Add(receipt);

            Putaway? putaway = null;
            if (location != null)
            {
                Lot? lot = null;
                // A lot is looked up by number only on its first use in this request, and created
                // with the line's expiration date if it does not exist.
                if (!string.IsNullOrWhiteSpace(line.LotNumber) && !lotCache.TryGetValue(line.LotNumber, out lot))
                {
                    lot = await _db.Lots.FirstOrDefaultAsync(l => l.LotNumber == line.LotNumber, cancellationToken).ConfigureAwait(false)
                        ?? _db.Lots.Add(new Lot { LotNumber = line.LotNumber, ExpirationDate = line.LotExpirationDateTime }).Entity;
                    lotCache[line.LotNumber] = lot;
                }

                var lotId = lot?.Id;
                // A lot with Id 0 was created in this loop and is not yet saved, so no stored
                // inventory can reference it and the query is skipped. Otherwise the query matches
                // LotId, and a null lotId matches rows that have no lot.
                var inventory = lot == null || lot.Id != 0
                    ? await _db.Inventories.FirstOrDefaultAsync(i => i.LocationId == location.Id && i.ItemMasterId == item.Id && i.LotId == lotId, cancellationToken).ConfigureAwait(false)
                    : null;
                // Inventory rows added earlier in this loop exist only in the Local set, so they
                // are searched too. This way two lines for the same item and lot at this location
                // build one row: lines of 5 and 3 give one new row of 8.
                inventory ??= _db.Inventories.Local.FirstOrDefault(i => i.Location == location && i.ItemMasterId == item.Id && i.Lot == lot && i.Id == 0);
                if (inventory == null)
                {
                    inventory = new Inventory { ItemMasterId = item.Id, Location = location, Lot = lot, UserId = receivedUser?.Id };
                    _db.Inventories.Add(inventory);
                }
                // The quantity is added to what the row already holds, and the save writes the new
                // total.
                inventory.Quantity += qty;

                // One putaway per receipt, for the full received quantity, with the same time and
                // user as the receipt.
                putaway = new Putaway { PoDetailReceipt = receipt, PutawayLocation = location, Quantity = qty, PutawayDateTime = now, PutawayUserId = receivedUser?.Id };
                _db.Putaways.Add(putaway);
            }
            created.Add((line, detail, receipt, putaway, qty));
        }

        try
        {
            // Everything added above is written by this one save. A DbUpdateException returns
            // SaveFailed, and in that case no trigger fires.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateException)
        {
            return PoReceiveErrors.SaveFailed;
        }

        // Triggers run in line order only after a successful save. For a cart, LocationName
        // carries the cart label and the location, zone and facility fields are null.
        foreach (var c in created)
        {
            var item = items[c.Line.ItemNumber];
            hostTriggers?.Receive?.Invoke(new PurchaseOrderReceive
            {
                ItemId = item.Uid,
                ItemNumber = item.ItemNumber,
                Quantity = c.Qty,
                LotNumber = c.Line.LotNumber,
                SerialNumber = c.Line.SerialNumber,
                LocationName = location?.Name ?? cart?.Label,
                LocationId = location?.Uid,
                ZoneName = location?.Zone?.Name,
                ZoneId = location?.Zone?.Uid,
                FacilityName = location?.Facility?.Name,
                FacilityId = location?.FacilityId,
                PoNumber = header.PoNumber,
                PoLineNumber = c.Line.LineNumber
            });
            // Only location receipts have a putaway, so only they fire Putaway.
            if (c.Putaway != null)
            {
                hostTriggers?.Putaway?.Invoke(new PurchaseOrderPutaway
                {
                    ItemId = item.Uid,
                    ItemNumber = item.ItemNumber,
                    Quantity = c.Qty,
                    LotNumber = c.Line.LotNumber,
                    SerialNumber = c.Line.SerialNumber,
                    LocationName = location!.Name,
                    LocationId = location.Uid,
                    ZoneName = location.Zone?.Name,
                    ZoneId = location.Zone?.Uid,
                    FacilityName = location.Facility?.Name,
                    FacilityId = location.FacilityId,
                    PoNumber = header.PoNumber,
                    PoLineNumber = c.Line.LineNumber
                });
            }
        }
        // Complete fires once per PO, and only when it was received into a location.
        if (header.Status == PoHeaderStatus.Complete)
            hostTriggers?.Complete?.Invoke(new PurchaseOrderComplete { PoNumber = header.PoNumber });

        // Ids are read from the entities, which the save populated.
        return new AddReceivedPoResult
        {
            PoHeaderId = header.Id,
            PoNumber = header.PoNumber,
            Status = header.Status,
            ReceivedToStorage = toLocation,
            PoLines = created.Select(c => new AddReceivedPoResultLine
            {
                LineNumber = c.Line.LineNumber,
                ItemNumber = c.Line.ItemNumber,
                PoDetailId = c.Detail.Id,
                PoDetailReceiptId = c.Receipt.Id,
                ReceivedQuantity = c.Qty,
                PutawayId = c.Putaway?.Id
            }).ToList()
        };
    }
}
#pragma warning restore CS0618
