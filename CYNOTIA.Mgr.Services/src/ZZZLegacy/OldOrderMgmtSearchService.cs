/*
 * Turns one scanned or typed string into a single search result by trying a fixed chain of lookups
 * and returning at the first stage that matches. The order is item alias, exact item number,
 * location name, cart label, order number, and finally a substring search over item numbers and
 * descriptions. Every lookup compares upper-cased values on both sides, so matching ignores case,
 * and every query runs without change tracking. Failures come back as ErrorOr errors rather than
 * exceptions. BuildCartLabel formats the cart text for both the item branch and the order branch.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search;
using Microsoft.EntityFrameworkCore;
using ErrorOr;
using HomeGeneralSearchAliasItem = CYNOTIA.Mgr.Services.Search.Models.HomeGeneralSearchAliasItem;
using HomeGeneralSearchAliasItems = CYNOTIA.Mgr.Services.Search.Models.HomeGeneralSearchAliasItems;
using HomeGeneralSearchItems = CYNOTIA.Mgr.Services.Search.Models.HomeGeneralSearchItems;
using HomeGeneralSearchItemAlias = CYNOTIA.Mgr.Services.Search.Models.HomeGeneralSearchItemAlias;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Any use of this type produces an obsolete warning at build time, and the message points callers
/// to SearchService.
/// </summary>
[Obsolete("Use SearchService instead. This class will be removed after all clients are migrated to the new order management functionality.")]
public class OldOrderMgmtSearchService : IOldOrderMgmtSearchService
{
    /// <summary>
    /// This single context serves every query in the class; all of those queries use AsNoTracking,
    /// so the context does not track the returned entities.
    /// </summary>
    private readonly ManagerContext _db;
    /// <summary>
    /// Used only to fetch the id of the location that location searches must refuse.
    /// </summary>
    private readonly ILegacyLocationService _locationService;

    public OldOrderMgmtSearchService(ManagerContext db, ILegacyLocationService locationService)
    {
        _db = db;
        _locationService = locationService;
    }

    /// <summary>
    /// Each stage returns as soon as it matches, so a string that is both a location name and an
    /// order number resolves as a location. The one recursive path is the single-match substring
    /// case near the end, which calls this method again with the found item number.
    /// </summary>
    public async Task<ErrorOr<HomeGeneralSearchResponse>> GetSearchResponseAsync(string data)
    {
        // Only null, empty or all-whitespace input is rejected; the value is not trimmed, so "
        // ABC" keeps its leading space in every comparison below.
        if (string.IsNullOrWhiteSpace(data))
        {
            return Error.Validation("General.Validation", "Search data can't be empty.");
        }

        // The raw text is kept here because data may be replaced by an alias's item number. The
        // substring search and the MultipleItems result use this original value, while the final
        // not-found message shows data as it stands at that point.
        var originalSearchText = data;

        // Search to see if they scanned an alias
        var alias = await _db.ItemAliases
            .AsNoTracking()
            .Include(ia => ia.ItemMasters)
            .FirstOrDefaultAsync(ia => ia.Value.ToUpper() == data.ToUpper()).ConfigureAwait(false);

        // A matching alias decides the path: with no linked items it ends the search, with several
        // it asks the user to choose, and with one it feeds that item number into the item lookup.
        if (alias != null)
        {
            // This returns NotFound for the whole search, so the location, cart and order stages
            // are never tried even if the same text would match one of them.
            if (alias.ItemMasters.Count == 0)
            {
                return Error.NotFound("General.NotFound", "Scan matched to alias that isn't associated with any items.");
            }

            // Two or more linked items cannot be resolved automatically, so each linked item is
            // returned as a MultipleAliases choice with its id, number, description and image.
            if (alias.ItemMasters.Count > 1)
            {
                var aliasItems = new List<HomeGeneralSearchAliasItem>();
                foreach (var i in alias.ItemMasters)
                {
                    aliasItems.Add(new()
                    {
                        Id = i.Id,
                        ItemNumber = i.ItemNumber,
                        ItemDescription = i.ItemDescription,
                        ImageUrl = i.ImageUrl
                    });
                }

                return new HomeGeneralSearchResponse
                {
                    Type = GeneralSearchType.MultipleAliases,
                    Result = new HomeGeneralSearchAliasItems
                    {
                        Id = alias.Id,
                        Value = alias.Value,
                        AliasItems = aliasItems
                    }
                };
            }
            else
            {
                // With exactly one linked item, data becomes that item's number; for example, an
                // alias "0123" linked to item "ABC-1" makes the next query search for "ABC-1". A
                // null item number becomes an empty string, which the item lookup will then try to
                // match.
                data = alias.ItemMasters.FirstOrDefault()?.ItemNumber ?? string.Empty;
            }
        }

        // Now search for item number match
        var item = await _db.ItemMasters
            .AsNoTracking()
            .Include(i => i.DedicatedLocations)
                .ThenInclude(l => l.Zone)
            .Include(i => i.HomeLocation)
                .ThenInclude(l => l.Zone)
            .Include(i => i.PreferredPutawayLocation)
                .ThenInclude(l => l.Zone)
            .Include(i => i.Inventories)
                .ThenInclude(inv => inv.Lot)
            .Include(i => i.Inventories)
                .ThenInclude(inv => inv.Location)
                    .ThenInclude(l => l!.Zone)
            .Include(i => i.OrderDetails)
                .ThenInclude(od => od.CurrentCart)
            .Include(i => i.OrderDetails)
                .ThenInclude(od => od.OrderHeader)
                    .ThenInclude(oh => oh.CartCompartment)
            .Include(i => i.OrderDetails)
                .ThenInclude(od => od.OrderHeader)
                    .ThenInclude(oh => oh.Batch)
            .Include(i => i.PoDetails)
                .ThenInclude(pd => pd.PoDetailReceipts)
                    .ThenInclude(pdr => pdr.ReceivedLocation)
            .Include(i => i.PoDetails)
                .ThenInclude(pd => pd.PoDetailReceipts)
                    .ThenInclude(pdr => pdr.ReceivedCart)
            .Include(i => i.ItemAliases)
            .Include(i => i.ItemMetadataList)
            .AsSplitQuery()
            .FirstOrDefaultAsync(i => i.ItemNumber.ToUpper() == data.ToUpper())
            .ConfigureAwait(false);

        // On an exact item match, the code builds inventory rows first, then adds or relabels rows
        // for the home, preferred and dedicated locations, then builds order rows, alias rows and
        // in-process rows.
        if (item != null)
        {
            // rowId starts at 1 and advances for every real or placeholder row. Placeholders are
            // inserted at the front of the list, so RowId does not follow list position.
            int rowId = 1;
            // Holds the location ids already shown, so the home, preferred and dedicated checks
            // below add at most one placeholder per location.
            HashSet<int> locIdList = [];
            List<HomeGeneralSearchInventory> inventories = [];
            if (item.Inventories.Count > 0)
            {
                foreach (var l in item.Inventories)
                {
                    // The format text after the colon includes a leading space, so formatted dates
                    // start with a space. A missing lot or date interpolates as an empty string. A
                    // missing location gives LocationId 0, empty names, and the enum value behind
                    // default.
                    inventories.Add(new()
                    {
                        RowId = rowId,
                        InventoryId = l.Id,
                        ItemNumber = item.ItemNumber,
                        LocationId = l.LocationId ?? 0,
                        LocationName = l.Location?.Name ?? string.Empty,
                        Zone = l.Location?.Zone?.Name ?? string.Empty,
                        LotNumber = l.Lot?.LotNumber ?? string.Empty,
                        LotExpirationDateTime = $"{l.Lot?.ExpirationDate: MM/dd/yyyy}",
                        LocationType = (InventoryLocationType)(l.Location?.LocType ?? default),
                        Quantity = l.Quantity,
                        CreatedDateTime = $"{l.CreateDateTime: MM/dd/yyyy}",
                        UpdatedDateTime = $"{l.UpdatedDateTime: MM/dd/yyyy}",
                    });
                    rowId++;
                    // Inventory with no location id is listed but not recorded in the set, so it
                    // never suppresses a placeholder.
                    if (l.LocationId != null)
                    {
                        locIdList.Add(l.LocationId.Value);
                    }
                }
            }

            // Check for home location
            if (item.HomeLocationId != null)
            {
                // When the home location has no inventory row, a zero-quantity placeholder with a
                // null InventoryId and an empty ItemNumber is put first in the list.
                var homeLocId = item.HomeLocationId.Value;
                // Placeholders are inserted in the order home, preferred, dedicated, each at index
                // 0, so the last one inserted ends up on top. Example: inventory rows A(1) and
                // B(2) with home H and preferred P both missing give [P(4), H(3), A(1), B(2)].
                if (!locIdList.Contains(homeLocId))
                {
                    // Item has no inventory at home location yet(or entire order is allocated so location isn't recorded), so add it as empty location so user knows where to return if they need to
                    inventories.Insert(0, new()
                    {
                        RowId = rowId,
                        InventoryId = null,
                        LocationId = homeLocId,
                        ItemNumber = string.Empty,
                        LocationName = item.HomeLocation?.Name ?? string.Empty,
                        LocationType = InventoryLocationType.Home,
                        Zone = item.HomeLocation?.Zone?.Name ?? string.Empty,
                        LotNumber = string.Empty,
                        Quantity = 0
                    });
                    rowId++;
                    // Recording the home id here means a preferred location with the same id takes
                    // the else branch below, which relabels this placeholder as Preferred. When
                    // the two coincide, Preferred wins.
                    locIdList.Add(homeLocId);
                }
                else
                {
                    // Item does have inventory at home location, so set location type to Home so user knows that is this item's home location
                    var hl = inventories.FirstOrDefault(l => l.LocationId == homeLocId);
                    if (hl != null)
                    {
                        // Only the first row at the home location is relabelled; if several lots
                        // sit there, the others keep the location's own type.
                        hl.LocationType = InventoryLocationType.Home;
                    }
                }
            }

            // Check for preferred location
            if (item.PreferredPutawayLocationId != null)
            {
                // Works the same way as the home check: it adds a zero-quantity placeholder when
                // no row exists at this location, and otherwise relabels the first existing row.
                var preferredLocId = item.PreferredPutawayLocationId.Value;
                if (!locIdList.Contains(preferredLocId))
                {
                    // Item has no inventory at preferred location yet(or entire order is allocated so location isn't recorded), so add it as empty location so user knows where to return if they need to
                    inventories.Insert(0, new()
                    {
                        RowId = rowId,
                        InventoryId = null,
                        LocationId = preferredLocId,
                        ItemNumber = string.Empty,
                        LocationName = item.PreferredPutawayLocation?.Name ?? string.Empty,
                        LocationType = InventoryLocationType.Preferred,
                        Zone = item.PreferredPutawayLocation?.Zone?.Name ?? string.Empty,
                        LotNumber = string.Empty,
                        Quantity = 0
                    });
                    rowId++;
                    locIdList.Add(preferredLocId);
                }
                else
                {
                    // Item does have inventory at preferred location, so set location type to Preferred so user knows that is this item's preferred location
                    var pl = inventories.FirstOrDefault(l => l.LocationId == preferredLocId);
                    if (pl != null)
                    {
                        // This can overwrite a Home label set just above when the home and
                        // preferred ids are equal.
                        pl.LocationType = InventoryLocationType.Preferred;
                    }
                }
            }

            // Check for dedicated locations
            if (item.DedicatedLocations.Count > 0)
            {
                // Dedicated locations reuse the Preferred type for both placeholders and
                // relabelled rows, so in the result they look the same as the preferred putaway
                // location.
                foreach (var dedicatedLoc in item.DedicatedLocations)
                {
                    // Ids added to the set earlier in this loop stop a repeated dedicated location
                    // from getting a second placeholder.
                    if (!locIdList.Contains(dedicatedLoc.Id))
                    {
                        // Item has no inventory at dedicated location yet(or entire order is allocated so location isn't recorded), so add it as empty location so user knows where to return if they need to
                        inventories.Insert(0, new()
                        {
                            RowId = rowId,
                            InventoryId = null,
                            ItemNumber = string.Empty,
                            LocationId = dedicatedLoc.Id,
                            LocationName = dedicatedLoc.Name,
                            LocationType = InventoryLocationType.Preferred,
                            Zone = dedicatedLoc.Zone?.Name ?? string.Empty,
                            LotNumber = string.Empty,
                            Quantity = 0
                        });
                        rowId++;
                        locIdList.Add(dedicatedLoc.Id);
                    }
                    else
                    {
                        // Item does have inventory at dedicated location, so mark it like a preferred location so user knows it is one of this item's own locations
                        var hl = inventories.FirstOrDefault(l => l.LocationId == dedicatedLoc.Id);
                        if (hl != null)
                        {
                            hl.LocationType = InventoryLocationType.Preferred;
                        }
                    }
                }
            }

            // In-process rows use their own counter starting at 0, separate from rowId. Order
            // lines on carts are numbered first and PO receipts after them.
            List<HomeGeneralSearchInProcessInventory> inProcessInv = [];
            int inProcIdx = 0;

            List<HomeGeneralSearchOrderDetail> orders = [];
            if (item.OrderDetails.Count > 0)
            {
                foreach (var o in item.OrderDetails)
                {
                    // Id and LineId both hold the order detail id. The cart text comes from
                    // BuildCartLabel, so with cart "C1" and compartment "A" it reads "C1:A".
                    orders.Add(new()
                    {
                        Id = o.Id,
                        LineId = o.Id,
                        LineNumber = o.LineNumber,
                        ItemNumber = item.ItemNumber,
                        OrderNumber = o.OrderHeader.OrderNumber,
                        Quantity = o.Quantity,
                        Cart = BuildCartLabel(
                            o.CurrentCart?.Label,
                            o.OrderHeader.CartCompartment?.CompartmentName),
                        Batch = o.OrderHeader.Batch?.Name ?? string.Empty
                    });

                    // Add in-process if current cart isn't null
                    if (o.CurrentCartId != null)
                    {
                        // This label uses a colon followed by a space, unlike BuildCartLabel. Cart
                        // "C1" with compartment "A" gives "C1: A", and with no compartment it
                        // gives just "C1". A null cart label adds nothing to the concatenation.
                        var currentCartName = o.OrderHeader.CartCompartment == null ? string.Empty : $": {o.OrderHeader.CartCompartment?.CompartmentName}";
                        // Whether a cart row is added depends on CurrentCartId, not on the loaded
                        // CurrentCart, so the row appears whenever the id is set.
                        inProcessInv.Add(new()
                        {
                            RowId = inProcIdx++,
                            LocationName = o.CurrentCart?.Label + currentCartName,
                            InProcessType = InProcessInventoryType.Cart,
                            Quantity = o.Quantity
                        });
                    }
                }
            }

            // Each alias takes its description and quantity from the first metadata entry with the
            // same alias id. With no such entry, the description is an empty string and the
            // quantity is the default value of its type.
            List<HomeGeneralSearchItemAlias> aliases = [];
            if (item.ItemAliases.Any())
            {
                foreach (var a in item.ItemAliases)
                {
                    aliases.Add(new()
                    {
                        Id = a.Id,
                        ItemId = item.Id,
                        Value = a.Value,
                        Description = item.ItemMetadataList.Where(i => i.ItemAliasId == a.Id).Select(i => i.Description).FirstOrDefault() ?? string.Empty,
                        Quantity = item.ItemMetadataList.Where(i => i.ItemAliasId == a.Id).Select(iml => iml.Quantity).FirstOrDefault()
                    });
                }
            }

            // Next loop through PODetails to get an in-process item(received but not put away yet)
            if (item.PoDetails.Count > 0)
            {
                // Each receipt becomes one in-process row. The received location's name is used
                // before the received cart's label, and when neither id is set the row is still
                // added with an empty location name.
                foreach (var p in item.PoDetails)
                {
                    if (p.PoDetailReceipts.Count > 0)
                    {
                        foreach (var pdr in p.PoDetailReceipts)
                        {
                            string locName = string.Empty;
                            // Do only if received in process
                            if (pdr.ReceivedLocationId != null)
                            {
                                // In process received location
                                locName = pdr.ReceivedLocation?.Name ?? string.Empty;
                            }
                            else if (pdr.ReceivedCartId != null)
                            {
                                // In process received cart
                                locName = pdr.ReceivedCart?.Label ?? string.Empty;
                            }

                            // RowId continues from the cart rows above, because both kinds of row
                            // share inProcIdx.
                            inProcessInv.Add(new()
                            {
                                RowId = inProcIdx++,
                                LocationName = locName,
                                InProcessType = InProcessInventoryType.Receipt,
                                Quantity = pdr.ReceivedQuantity
                            });
                        }
                    }
                    // The counter also advances once per PO detail, even one without receipts, so
                    // numbering has gaps. Example: one cart row gets 0, a PO detail with two
                    // receipts gets 1 and 2, then 3 is skipped, and the next detail's first
                    // receipt gets 4.
                    inProcIdx++;
                }
            }

            // Category, image URL and home location name fall back to empty strings; the
            // description is passed through as stored.
            return new HomeGeneralSearchResponse
            {
                Type = GeneralSearchType.Item,
                Result = new HomeGeneralSearchItemMaster
                {
                    Id = item.Id,
                    ItemNumber = item.ItemNumber,
                    ItemDescription = item.ItemDescription,
                    Category = item.Category ?? string.Empty,
                    HomeLocation = item.HomeLocation?.Name ?? string.Empty,
                    ImageUrl = item.ImageUrl ?? string.Empty,
                    ItemAliases = aliases,
                    Inventories = inventories,
                    OrderDetails = orders,
                    InProcessInventories = inProcessInv,
                }
            };
        }

        // Next try for location match
        var loc = await _db.Locations
            .AsNoTracking()
            .Include(l => l.Inventories)
                .ThenInclude(x => x.ItemMaster)
            .Include(l => l.Inventories)
                .ThenInclude(inv => inv.ItemMaster)
                    .ThenInclude(i => i.HomeLocation)
            .Include(l => l.Inventories)
                .ThenInclude(inv => inv.ItemMaster)
                    .ThenInclude(i => i.PreferredPutawayLocation)
            .Include(l => l.Inventories)
                .ThenInclude(inv => inv.ItemMaster)
                    .ThenInclude(i => i.DedicatedLocations)
            .Include(l => l.Inventories)
                .ThenInclude(inv => inv.Lot)
            .AsSplitQuery()
            .FirstOrDefaultAsync(l => l.Name.ToUpper() == data.ToUpper())
            .ConfigureAwait(false);

        // The location stage runs only when the text matched no alias and no item number.
        if (loc is not null)
        {
            // See if this is the unknown location
            var unknownLocId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
            // The unknown location's id is looked up only after a location match, and inspecting
            // it ends the search with a validation error.
            if (loc.Id == unknownLocId)
            {
                return Error.Validation("General.Validation", "UNKNOWN location cannot be inspected.");
            }

            int rowId = 1;
            List<HomeGeneralSearchInventory> locInventories = [];
            // Add any inventory found
            if (loc.Inventories.Any())
            {
                foreach (var inv in loc.Inventories)
                {
                    // The type is chosen in this order: the item's home location, then its
                    // preferred location, then any of its dedicated locations, and otherwise the
                    // location's own LocType, or the default when that is missing. LocationName
                    // always comes from the searched location.
                    locInventories.Add(new()
                    {
                        RowId = rowId,
                        InventoryId = inv.Id,
                        LocationId = inv.LocationId ?? 0,
                        LocationName = loc.Name,
                        LocationType =
                            inv.ItemMaster.HomeLocationId == inv.LocationId ? InventoryLocationType.Home :
                            (
                                inv.ItemMaster.PreferredPutawayLocationId == inv.LocationId ? InventoryLocationType.Preferred :
                                (inv.ItemMaster.DedicatedLocations.Any(dl => dl.Id == inv.LocationId)
                                    ? InventoryLocationType.Preferred :
                                    (
                                        (InventoryLocationType)(inv.Location?.LocType ?? default)
                                    )
                                )
                            ),
                        ItemNumber = inv.ItemMaster.ItemNumber,
                        LotNumber = inv.Lot?.LotNumber ?? string.Empty,
                        LotExpirationDateTime = $"{inv.Lot?.ExpirationDate: MM/dd/yyyy}",
                        Quantity = inv.Quantity,
                        CreatedDateTime = $"{inv.CreateDateTime: MM/dd/yyyy}",
                        UpdatedDateTime = $"{inv.UpdatedDateTime: MM/dd/yyyy}",
                    });
                    // rowId advances once for each inventory row, so the placeholder rows below
                    // continue the numbering.
                    rowId++;
                }
            }

            // Add any items with home or preferred location
            var itemsWithPreferred = await _db.ItemMasters
                .AsNoTracking()
                .Where(i =>
                    i.HomeLocationId == loc.Id ||
                    i.PreferredPutawayLocationId == loc.Id ||
                    i.DedicatedLocations.Contains(loc)
                )
                .ToListAsync().ConfigureAwait(false);
            // Adds a zero-quantity row for items assigned to this location as home, preferred or
            // dedicated but with no inventory here. Items are compared by ItemNumber, so an item
            // that already has any row is skipped.
            if (itemsWithPreferred.Any())
            {
                foreach (var i in itemsWithPreferred)
                {
                    if (!locInventories.Any(l => l.ItemNumber == i.ItemNumber))
                    {
                        // The type is Home only for the item's home location; preferred and
                        // dedicated assignments both show as Preferred. The dates are the item
                        // record's created and updated times, not inventory times.
                        locInventories.Add(new()
                        {
                            RowId = rowId,
                            InventoryId = null,
                            LocationId = loc.Id,
                            LocationName = loc.Name,
                            LocationType = i.HomeLocationId == loc.Id ? InventoryLocationType.Home : InventoryLocationType.Preferred,
                            ItemNumber = i.ItemNumber,
                            LotNumber = string.Empty,
                            Quantity = 0,
                            CreatedDateTime = $"{i.CreateDateTime: MM/dd/yyyy}",
                            UpdatedDateTime = $"{i.UpdatedDateTime: MM/dd/yyyy}",
                        });
                    }

                    // The counter advances even for skipped items, so RowIds can skip. Example:
                    // inventory rows 1 and 2 hold items X and Y, assigned items are X and Z, X is
                    // skipped but uses 3, and Z gets 4.
                    rowId++;
                }
            }

            // LocType is sent as its integer value, and PickSequence is passed through unchanged.
            return new HomeGeneralSearchResponse
            {
                Type = GeneralSearchType.Location,
                Result = new HomeGeneralSearchLocation
                {
                    Id = loc.Id,
                    Name = loc.Name,
                    LocationType = (int)loc.LocType,
                    PickSequence = loc.PickSequence,
                    Inventories = locInventories
                }
            };
        }

        // Next try for Cart match (labels can be custom assigned to carts)
        var cart = await _db.Carts
            .AsNoTracking()
            .Include(c => c.PoDetailReceipts)
                .ThenInclude(x => x.PoDetail)
                .ThenInclude(x => x.ItemMaster)
            .Include(c => c.PoDetailReceipts)
                .ThenInclude(pdr => pdr.PoDetail)
                    .ThenInclude(pd => pd.PoHeader)
            .Include(c => c.CurrentCartOrderDetails)
                .ThenInclude(od => od.ItemMaster)
            .Include(c => c.CurrentCartOrderDetails)
                .ThenInclude(od => od.OrderHeader)
                    .ThenInclude(oh => oh.Batch)
            .Include(c => c.CartTypes)
            .AsSplitQuery()
            .FirstOrDefaultAsync(c => c.Label.ToUpper() == data.ToUpper())
            .ConfigureAwait(false);

        // A cart match lists the PO receipts currently on the cart and the order lines whose
        // current cart it is.
        if (cart != null)
        {
            // Reads PoHeader and ItemMaster through each receipt's PoDetail, all of which the cart
            // query loaded.
            var poDetails = cart.PoDetailReceipts
                .Select(p => new HomeGeneralSearchPoDetail
                {
                    Id = p.Id,
                    PoNumber = p.PoDetail.PoHeader.PoNumber,
                    ItemNumber = p.PoDetail.ItemMaster.ItemNumber,
                    Quantity = p.ReceivedQuantity
                })
                .ToList();

            // Unlike the item and order branches, cart order rows carry no Cart text, since the
            // cart is the search subject.
            var orderDetails = cart.CurrentCartOrderDetails
                .Select(o => new HomeGeneralSearchOrderDetail
                {
                    Id = o.Id,
                    LineId = o.Id,
                    LineNumber = o.LineNumber,
                    ItemNumber = o.ItemMaster.ItemNumber,
                    OrderNumber = o.OrderHeader.OrderNumber,
                    Quantity = o.Quantity,
                    Batch = o.OrderHeader.Batch?.Name ?? string.Empty
                })
                .ToList();

            // CartTypes is a comma-separated list of type names; types named "A" and "B" give "A,
            // B", and no types give an empty string.
            return new HomeGeneralSearchResponse
            {
                Type = GeneralSearchType.Cart,
                Result = new HomeGeneralSearchCart()
                {
                    Id = cart.Id,
                    Label = cart.Label,
                    // Friendly string from cart types junction (used for display)
                    CartTypes = cart.CartTypes.Any()
                        ? string.Join(", ", cart.CartTypes.Select(ct => ct.Name))
                        : string.Empty,
                    OrderDetails = orderDetails,
                    PoDetails = poDetails
                }
            };
        }

        // Finally let's try an order number match
        var order = await _db.OrderHeaders
            .AsNoTracking()
            .Include(oh => oh.OrderDetails)
                .ThenInclude(x => x.ItemMaster)
            .Include(oh => oh.OrderDetails)
                .ThenInclude(od => od.CurrentCart)
            .Include(oh => oh.CartCompartment)
            .Include(oh => oh.Batch)
            .FirstOrDefaultAsync(oh => oh.OrderNumber.ToUpper() == data.ToUpper())
            .ConfigureAwait(false);

        // Order lines get their cart text from each line's current cart combined with the order's
        // single compartment.
        if (order is not null)
        {
            var orderDetails = order.OrderDetails
                .Select(o => new HomeGeneralSearchOrderDetail
                {
                    Id = o.Id,
                    LineId = o.Id,
                    LineNumber = o.LineNumber,
                    ItemNumber = o.ItemMaster.ItemNumber,
                    OrderNumber = order.OrderNumber,
                    Quantity = o.Quantity,
                    Cart = BuildCartLabel(
                        o.CurrentCart?.Label,
                        order.CartCompartment?.CompartmentName),
                    Batch = order.Batch?.Name ?? string.Empty
                })
                .ToList();

            // OrderStatus is sent as its integer value.
            return new HomeGeneralSearchResponse
            {
                Type = GeneralSearchType.Order,
                Result = new HomeGeneralSearchOrder
                {
                    Id = order.Id,
                    OrderNumber = order.OrderNumber,
                    OrderStatus = (int)order.OrderStatus,
                    OrderDetails = orderDetails
                }
            };
        }

        // At this point no item found, so try a contains search on both item number and description
        var upperSearchText = originalSearchText.ToUpper();
        // Uses the original text even when an alias changed data. The query returns at most 50
        // matches sorted by item number, and it runs only when ToListAsync is called below.
        var items = _db.ItemMasters
            .AsNoTracking()
            .Where(i => i.ItemNumber.ToUpper().Contains(upperSearchText) ||
                        (i.ItemDescription != null && i.ItemDescription.ToUpper().Contains(upperSearchText)))
            .OrderBy(i => i.ItemNumber)
            .Take(50)
            .Select(i => new HomeGeneralSearchAliasItem()
            {
                Id = i.Id,
                ItemNumber = i.ItemNumber,
                ItemDescription = i.ItemDescription,
                ImageUrl = i.ImageUrl,
            });

        var itemResults = await items.ToListAsync().ConfigureAwait(false);

        // With one match, the method runs again with that item's exact number. The new call starts
        // from the alias lookup, so an alias with the same value would be handled first; otherwise
        // it reaches the item branch and returns the full item result.
        if (itemResults.Count == 1)
        {
            // Only one search match went ahead and search as if they scanned the item number(due to above alias search finding no match, else block recalls this method with the ItemNumber), just to return same result
            return await GetSearchResponseAsync(itemResults[0].ItemNumber!).ConfigureAwait(false);
        }
        else if (itemResults.Count > 0)
        {
            // Multiple item matches so send back list of results for user to select one
            return new HomeGeneralSearchResponse
            {
                Type = GeneralSearchType.MultipleItems,
                Result = new HomeGeneralSearchItems
                {
                    Id = 0,
                    Value = originalSearchText,
                    Items = itemResults
                }
            };
        }

        // Finally, nothing else found so just return not found
        return Error.NotFound("General.NotFound", $"No results found for {data}");
    }

    /// <summary>
    /// Returns an empty string whenever the cart label is empty, whatever the compartment.
    /// Otherwise it joins label and compartment with a bare colon: "C1" and "A" give "C1:A", "C1"
    /// with no compartment gives "C1", and a null label with "A" gives an empty string.
    /// </summary>
    private static string BuildCartLabel(string? cartLabel, string? compartmentName)
    {
        if (string.IsNullOrEmpty(cartLabel))
        {
            return string.Empty;
        }

        if (!string.IsNullOrEmpty(compartmentName))
        {
            return $"{cartLabel}:{compartmentName}";
        }

        return cartLabel;
    }
}
