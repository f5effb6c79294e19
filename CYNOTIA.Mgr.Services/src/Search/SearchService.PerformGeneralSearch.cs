/*
 * Turns one scanned or typed string into a single typed search result by trying, in a fixed order,
 * an alias, an exact item number, a location name, a cart label, an order number, and finally a
 * partial match on item number or description. Each stage runs a no-tracking database query and
 * returns as soon as it matches, so an earlier kind wins when a string could match several. An
 * alias tied to exactly one item replaces the search value with that item's number for the later
 * exact stages, while the partial stage still uses the original text. Failures come back as
 * ErrorOr validation or not-found errors rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Services.Search.Models;
using Enums = CYNOTIA.Mgr.Services.Search.Models.Enums;

namespace CYNOTIA.Mgr.Services.Search
{
  public partial class SearchService : ISearchService
  {
    /// <summary>
    /// Exact stages compare uppercased values on both sides, so matching ignores case. When every
    /// stage misses, a not-found error is returned whose message holds the current search value.
    /// </summary>
    public async Task<ErrorOr<HomeGeneralSearchResponse>> PerformGeneralSearchAsync(string data)
    {
      // Null, empty and whitespace-only input is rejected before any query runs.
      if (string.IsNullOrWhiteSpace(data))
        return Error.Validation("General.Validation", "Search data can't be empty.");

      // Keeps the caller's original text because data may be overwritten by the alias stage; the
      // partial-match stage and the multiple-items result use this copy.
      var searchText = data;

      // First, check if the data matches any aliases, which is the most unique identifier
      ItemAlias? aliasMatch = await _db.ItemAliases
        .AsNoTracking()
        .Include(ia => ia.ItemMasters)
        .FirstOrDefaultAsync(ia => ia.Value.ToUpper() == data.ToUpper())
        .ConfigureAwait(false);
      // A matching alias decides the path: no items ends the search, several items return a pick
      // list, and one item falls through with its item number.
      if (aliasMatch is not null)
      {
        // An alias with no items stops the whole search here, even if the same text is also a
        // location, cart or order.
        if (aliasMatch.ItemMasters.Count == 0)
          return Error.NotFound("General.NotFound", "Scan matched to alias that isn't associated with any items.");

        // Several items share this alias, so the caller gets a list to choose from instead of one
        // item's details.
        if (aliasMatch.ItemMasters.Count > 1)
        {
          var aliasItems = new List<HomeGeneralSearchAliasItem>();
          foreach (var itemMaster in aliasMatch.ItemMasters)
          {
            aliasItems.Add(new HomeGeneralSearchAliasItem
            {
              Id = itemMaster.Id,
              ItemNumber = itemMaster.ItemNumber,
              ItemDescription = itemMaster.ItemDescription,
              ImageUrl = itemMaster.ImageUrl
            });
          }
          return new HomeGeneralSearchResponse()
          {
            Type = Enums.GeneralSearchType.MultipleAliases,
            Result = new HomeGeneralSearchAliasItems
            {
              Id = aliasMatch.Id,
              Value = aliasMatch.Value,
              AliasItems = aliasItems
            }
          };
        }

        // If only one item exists, set the data to that item's number and continue
        data = aliasMatch.ItemMasters.FirstOrDefault()?.ItemNumber ?? string.Empty;
      }

      // Second, check if the data matches any item numbers
      ItemMaster? item = await _db.ItemMasters
        .AsNoTracking()
        .Include(i => i.DedicatedLocations).ThenInclude(l => l.Zone)
        .Include(i => i.HomeLocation).ThenInclude(l => l.Zone)
        .Include(i => i.PreferredPutawayLocation).ThenInclude(l => l.Zone)
        .Include(i => i.Inventories).ThenInclude(inv => inv.Lot)
        .Include(i => i.Inventories).ThenInclude(inv => inv.Location).ThenInclude(l => l.Zone)
        .Include(i => i.PickTicketLines).ThenInclude(ptl => ptl.CurrentCart)
        .Include(i => i.PickTicketLines).ThenInclude(ptl => ptl.PickTicket).ThenInclude(pt => pt.Order)
        .Include(i => i.PickTicketLines).ThenInclude(ptl => ptl.PickTicket).ThenInclude(pt => pt.Batch)
        .Include(i => i.PickTicketLines).ThenInclude(ptl => ptl.PickTicket).ThenInclude(pt => pt.CartCompartment)
        .Include(i => i.ItemAliases)
        .Include(i => i.PoDetails).ThenInclude(pd => pd.PoDetailReceipts).ThenInclude(pdr => pdr.ReceivedLocation)
        .Include(i => i.PoDetails).ThenInclude(pd => pd.PoDetailReceipts).ThenInclude(pdr => pdr.ReceivedCart)
        .Include(i => i.ItemMetadataList)
        .AsSplitQuery()
        .FirstOrDefaultAsync(i => i.ItemNumber.ToUpper() == data.ToUpper())
        .ConfigureAwait(false);
      // Exact item match: builds the inventory grid, pick ticket lines, aliases and in-process
      // quantities from the eagerly loaded navigations.
      if (item is not null)
      {
        // Row ids start at 1 and increase by one for every row added, including placeholder rows.
        int rowId = 1;
        // Holds every location id that already has a row, whether from real inventory or an
        // inserted placeholder, so each home, preferred or dedicated location gets at most one
        // placeholder.
        var homeLocationIds = new HashSet<int>();
        var inventories = new List<HomeGeneralSearchInventory>();
        // One row per inventory record; a record with no location gets LocationId 0 and type
        // Empty, and a missing lot gives empty lot text.
        if (item.Inventories.Count != 0)
        {
          foreach (var inv in item.Inventories)
          {
            inventories.Add(new HomeGeneralSearchInventory
            {
              RowId = rowId,
              InventoryId = inv.Id,
              ItemNumber = item.ItemNumber,
              LocationId = inv.LocationId.GetValueOrDefault(),
              LocationName = inv.Location?.Name ?? string.Empty,
              Zone = inv.Location?.Zone?.Name ?? string.Empty,
              LotNumber = inv.Lot?.LotNumber ?? string.Empty,
              LotExpirationDateTime = $"{inv.Lot?.ExpirationDate: MM/dd/yyyy}",
              LocationType = inv.Location is null ? (int)Enums.InvLocType.Empty : (int)inv.Location.LocType,
              Quantity = inv.Quantity,
              CreatedDateTime = $"{inv.CreateDateTime: MM/dd/yyyy}",
              UpdatedDateTime = $"{inv.UpdatedDateTime: MM/dd/yyyy}",
            });
            rowId++;
            // Only inventory with a location is recorded, so a location-less record never stops a
            // placeholder from being added.
            if (inv.LocationId.HasValue)
              homeLocationIds.Add(inv.LocationId.Value);
          }
        }

        // If the home location has no stock row, a zero-quantity placeholder with no inventory id
        // is added; otherwise the first row already at that location is relabelled Home.
        if (item.HomeLocationId.HasValue)
        {
          int homeLocId = item.HomeLocationId.Value;
          if (!homeLocationIds.Contains(homeLocId))
          {
            // Each placeholder is inserted at index 0, so later inserts land above earlier ones
            // and the final list runs dedicated, then preferred, then home, then inventory. With
            // two inventory rows (RowId 1 and 2), a home placeholder gets RowId 3 and a preferred
            // one RowId 4, giving display order 4, 3, 1, 2.
            inventories.Insert(0, new HomeGeneralSearchInventory
            {
              RowId = rowId,
              InventoryId = null,
              LocationId = homeLocId,
              ItemNumber = string.Empty,
              LocationName = item.HomeLocation?.Name ?? string.Empty,
              Zone = item.HomeLocation?.Zone?.Name ?? string.Empty,
              LotNumber = string.Empty,
              LocationType = (int)Enums.InvLocType.Home,
              Quantity = 0
            });
            rowId++;
            homeLocationIds.Add(homeLocId);
          }
          else
          {
            // Only the first row at the location is relabelled; other lots stored in the same
            // location keep their original type.
            var existingLoc = inventories.FirstOrDefault(x => x.LocationId == homeLocId);
            if (existingLoc is not null)
              existingLoc.LocationType = (int)Enums.InvLocType.Home;
          }
        }

        // The preferred putaway location is shown as Dedicated. If it equals the home location,
        // the id is already in the set, so the else branch relabels that row, even the home
        // placeholder, from Home to Dedicated.
        if (item.PreferredPutawayLocationId.HasValue)
        {
          int preferredLocId = item.PreferredPutawayLocationId.Value;
          if (!homeLocationIds.Contains(preferredLocId))
          {
            inventories.Insert(0, new HomeGeneralSearchInventory
            {
              RowId = rowId,
              InventoryId = null,
              LocationId = preferredLocId,
              ItemNumber = string.Empty,
              LocationName = item.PreferredPutawayLocation?.Name ?? string.Empty,
              Zone = item.PreferredPutawayLocation?.Zone?.Name ?? string.Empty,
              LotNumber = string.Empty,
              LocationType = (int)Enums.InvLocType.Dedicated,
              Quantity = 0
            });
            rowId++;
            homeLocationIds.Add(preferredLocId);
          }
          else
          {
            var existingLoc = inventories.FirstOrDefault(x => x.LocationId == preferredLocId);
            if (existingLoc is not null)
              existingLoc.LocationType = (int)Enums.InvLocType.Dedicated;
          }
        }

        // Dedicated locations follow the same rule: add a placeholder when the location is unseen,
        // otherwise relabel its first row as Dedicated. Adding each id to the set also prevents a
        // repeated location in the list from producing two placeholders.
        if (item.DedicatedLocations.Count != 0)
        {
          foreach (var dedicatedLoc in item.DedicatedLocations)
          {
            if (!homeLocationIds.Contains(dedicatedLoc.Id))
            {
              inventories.Insert(0, new HomeGeneralSearchInventory
              {
                RowId = rowId,
                InventoryId = null,
                ItemNumber = string.Empty,
                LocationId = dedicatedLoc.Id,
                LocationName = dedicatedLoc.Name,
                LocationType = (int)Enums.InvLocType.Dedicated,
                Zone = dedicatedLoc.Zone?.Name ?? string.Empty,
                LotNumber = string.Empty,
                Quantity = 0
              });
              rowId++;
              homeLocationIds.Add(dedicatedLoc.Id);
            }
            else
            {
              var existingLoc = inventories.FirstOrDefault(x => x.LocationId == dedicatedLoc.Id);
              if (existingLoc is not null)
                existingLoc.LocationType = (int)Enums.InvLocType.Dedicated;
            }
          }
        }

        // In-process entries combine quantities sitting on carts from picking with quantities
        // received against purchase order lines.
        var inProcessInventories = new List<HomeGeneralSearchInProcessInventory>();
        // Unlike the inventory rows, in-process row ids start at 0 and are shared by the picked
        // and received entries.
        int inProcessRowId = 0;
        var pickTicketLines = new List<HomeGeneralSearchPickTicketLine>();
        // Every pick ticket line for the item is listed, whatever its pick status; the order,
        // batch, ticket number and cart text come from the loaded pick ticket.
        if (item.PickTicketLines.Count != 0)
        {
          foreach (var ptl in item.PickTicketLines)
          {
            pickTicketLines.Add(new HomeGeneralSearchPickTicketLine
            {
              Id = ptl.Id,
              PickTicketId = ptl.PickTicketId,
              LineNumber = ptl.LineNumber,
              ItemNumber = item.ItemNumber,
              OrderNumber = ptl.PickTicket.Order.OrderNumber,
              Quantity = ptl.Quantity,
              Cart = BuildCartLabel(ptl.CurrentCart?.Label, ptl.PickTicket.CartCompartment?.CompartmentName),
              Batch = ptl.PickTicket.Batch?.Name ?? string.Empty,
              PickTicketNumber = ptl.PickTicket.PickTicketNumber,
              PickStatus = (int)ptl.PickStatus,
            });

            // A line that is currently on a cart also counts as a Picked in-process quantity at
            // that cart.
            if (ptl.CurrentCartId.HasValue)
            {
              // The compartment name is appended after a colon only when the ticket has a
              // compartment, for example label C12 with compartment A gives "C12: A".
              string cartPostfix = ptl.PickTicket.CartCompartment is null ? string.Empty : ": " + ptl.PickTicket.CartCompartment?.CompartmentName;
              inProcessInventories.Add(new HomeGeneralSearchInProcessInventory
              {
                RowId = inProcessRowId++,
                LocationName = ptl.CurrentCart?.Label + cartPostfix,
                InProcessType = (int)ItemInProcessType.Picked,
                Quantity = ptl.Quantity
              });
            }
          }
        }

        // Description and quantity for each alias come from the first metadata entry linked to
        // that alias id; with no such entry, the description is empty and the quantity takes its
        // type's default.
        var itemAliases = new List<HomeGeneralSearchItemAlias>();
        if (item.ItemAliases.Any())
        {
          foreach (var alias in item.ItemAliases)
          {
            itemAliases.Add(new HomeGeneralSearchItemAlias
            {
              Id = alias.Id,
              ItemId = item.Id,
              Value = alias.Value,
              Description = item.ItemMetadataList.Where(m => m.ItemAliasId == alias.Id).Select(m => m.Description).FirstOrDefault() ?? string.Empty,
              Quantity = item.ItemMetadataList.Where(m => m.ItemAliasId == alias.Id).Select(m => m.Quantity).FirstOrDefault()
            });
          }
        }

        // Each purchase order receipt becomes a Received entry. A received location name is used
        // when a location id is set, otherwise the cart label, and empty text when neither id is
        // set.
        if (item.PoDetails.Count > 0)
        {
          foreach (var pod in item.PoDetails)
          {
            if (pod.PoDetailReceipts.Count > 0)
            {
              foreach (var pdr in pod.PoDetailReceipts)
              {
                string receivedLocation = string.Empty;
                if (pdr.ReceivedLocationId.HasValue)
                  receivedLocation = pdr.ReceivedLocation?.Name ?? string.Empty;
                else if (pdr.ReceivedCartId.HasValue)
                  receivedLocation = pdr.ReceivedCart?.Label ?? string.Empty;

                inProcessInventories.Add(new HomeGeneralSearchInProcessInventory
                {
                  RowId = inProcessRowId++,
                  LocationName = receivedLocation,
                  InProcessType = (int)ItemInProcessType.Received,
                  Quantity = pdr.ReceivedQuantity
                });
              }
            }
            // The counter also advances once per purchase order detail, so ids stay unique but
            // skip values: two receipts on one detail take 0 and 1, and the next detail's first
            // receipt takes 3.
            inProcessRowId++;
          }
        }

        // Item result; the home location is reported by name only, and a missing category or image
        // becomes empty text.
        return new HomeGeneralSearchResponse()
        {
          Type = Enums.GeneralSearchType.Item,
          Result = new HomeGeneralSearchItemMaster
          {
            Id = item.Id,
            ItemNumber = item.ItemNumber,
            ItemDescription = item.ItemDescription,
            Category = item.Category ?? string.Empty,
            HomeLocation = item.HomeLocation?.Name ?? string.Empty,
            ImageUrl = item.ImageUrl ?? string.Empty,
            ItemAliases = itemAliases,
            Inventories = inventories,
            PickTicketLines = pickTicketLines,
            InProcessInventories = inProcessInventories,
          }
        };
      }

      // Third, check if the data matches a location
      var location = await _db.Locations
        .AsNoTracking()
        .Include(l => l.Inventories).ThenInclude(x => x.ItemMaster)
        .Include(l => l.Inventories).ThenInclude(inv => inv.ItemMaster)
        .ThenInclude(i => i.HomeLocation)
        .Include(l => l.Inventories).ThenInclude(inv => inv.ItemMaster)
        .ThenInclude(i => i.PreferredPutawayLocation)
        .Include(l => l.Inventories).ThenInclude(inv => inv.ItemMaster)
        .ThenInclude(i => i.DedicatedLocations)
        .Include(l => l.Inventories).ThenInclude(inv => inv.Lot)
        .AsSplitQuery()
        .FirstOrDefaultAsync(l => l.Name.ToUpper() == data.ToUpper())
        .ConfigureAwait(false);

      // Exact location match: lists the stock held there plus items assigned to the location that
      // have no stock in it.
      if (location is not null)
      {
        // The location reserved for unknown stock is refused with a validation error, and the cart
        // and order stages are not tried.
        int unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
        if (location.Id == unknownLocationId)
          return Error.Validation("General.Validation", "UNKNOWN location cannot be inspected.");

        var inventories = new List<HomeGeneralSearchInventory>();
        int rowId = 1;
        // Row type priority per inventory record: Home when the item's home is this location, else
        // Dedicated when it is the preferred putaway or one of the dedicated locations, else the
        // location's own type, or Empty when the Location reference is null.
        if (location.Inventories.Any())
        {
          foreach (var inv in location.Inventories)
          {
            inventories.Add(new HomeGeneralSearchInventory
            {
              RowId = rowId,
              InventoryId = inv.Id,
              LocationId = inv.LocationId.GetValueOrDefault(),
              LocationName = location.Name,
              LocationType = inv.ItemMaster.HomeLocationId == inv.LocationId ? (int)Enums.InvLocType.Home :
                       (inv.ItemMaster.PreferredPutawayLocationId == inv.LocationId ? (int)Enums.InvLocType.Dedicated :
                         inv.ItemMaster.DedicatedLocations.Any(l => l.Id == inv.LocationId) ? (int)Enums.InvLocType.Dedicated :
                         inv.Location is null ? (int)Enums.InvLocType.Empty : (int)inv.Location.LocType),
              ItemNumber = inv.ItemMaster.ItemNumber,
              LotNumber = inv.Lot?.LotNumber ?? string.Empty,
              LotExpirationDateTime = $"{inv.Lot?.ExpirationDate: MM/dd/yyyy}",
              Quantity = inv.Quantity,
              CreatedDateTime = $"{inv.CreateDateTime: MM/dd/yyyy}",
              UpdatedDateTime = $"{inv.UpdatedDateTime: MM/dd/yyyy}",
            });

            rowId++;
          }
        }

        // A separate query finds items whose home, preferred putaway or dedicated locations
        // include this one, whether or not they hold stock here.
        var homeLocs = await _db.ItemMasters.AsNoTracking()
          .Where(i => i.HomeLocationId == location.Id || i.PreferredPutawayLocationId == location.Id || i.DedicatedLocations.Contains(location))
          .ToListAsync()
          .ConfigureAwait(false);
        if (homeLocs.Any())
        {
          foreach (var i in homeLocs)
          {
            // Check if a row entry already exists
            var existingEntry = inventories.Any(inv => inv.LocationId == location.Id && inv.ItemNumber == i.ItemNumber);
            // A placeholder is added only when no row exists yet for the same item number at this
            // location, so stocked items are not listed twice.
            if (!existingEntry)
            {
              inventories.Add(new HomeGeneralSearchInventory
              {
                RowId = rowId,
                InventoryId = null,
                LocationId = location.Id,
                LocationName = location.Name,
                LocationType = i.HomeLocationId == location.Id ?
                  (int)Enums.InvLocType.Home :
                  (int)Enums.InvLocType.Dedicated,
                ItemNumber = i.ItemNumber,
                LotNumber = string.Empty,
                Quantity = 0,
                CreatedDateTime = $"{i.CreateDateTime: MM/dd/yyyy}",
                UpdatedDateTime = $"{i.UpdatedDateTime: MM/dd/yyyy}",
              });
            }

            // The row id advances even when no placeholder is added, so ids can skip: with two
            // stock rows (1, 2) and one assigned item already stocked, the next placeholder gets
            // RowId 4.
            rowId++;
          }
        }

        // Location result carrying its type and pick sequence alongside the rows built above.
        return new HomeGeneralSearchResponse()
        {
          Type = Enums.GeneralSearchType.Location,
          Result = new HomeGeneralSearchLocation
          {
            Id = location.Id,
            Name = location.Name,
            LocationType = (int)location.LocType,
            PickSequence = location.PickSequence,
            Inventories = inventories,
          }
        };
      }

      // Fourth, check if the data matches a cart
      var cart = await _db.Carts
        .AsNoTracking()
        .Include(c => c.PoDetailReceipts).ThenInclude(x => x.PoDetail).ThenInclude(x => x.ItemMaster)
        .Include(c => c.PoDetailReceipts).ThenInclude(x => x.PoDetail).ThenInclude(x => x.PoHeader)
        .Include(c => c.CurrentCartPickTicketLines).ThenInclude(ptl => ptl.ItemMaster)
        .Include(c => c.CurrentCartPickTicketLines).ThenInclude(ptl => ptl.PickTicket).ThenInclude(pt => pt.Order)
        .Include(c => c.CurrentCartPickTicketLines).ThenInclude(ptl => ptl.PickTicket).ThenInclude(pt => pt.Batch)
        .Include(c => c.CurrentCartConsolidationLines).ThenInclude(ptcl => ptcl.ItemMaster)
        .Include(c => c.CurrentCartConsolidationLines).ThenInclude(ptcl => ptcl.Consolidation).ThenInclude(cl => cl.Order)
        .Include(c => c.CartTypes)
        .AsSplitQuery()
        .FirstOrDefaultAsync(c => c.Label.ToUpper() == data.ToUpper())
        .ConfigureAwait(false);

      // Exact cart label match: lists receipts, pick ticket lines and consolidation lines
      // currently on the cart. The pick lines here leave cart, ticket number and pick status
      // unset.
      if (cart is not null)
      {
        // Id holds the receipt's id, while the header and item ids come from the receipt's
        // purchase order detail.
        var poDetails = cart.PoDetailReceipts.Select(pdr => new HomeGeneralSearchPoDetail
        {
          Id = pdr.Id,
          PoHeaderId = pdr.PoDetail.PoHeaderId,
          ItemMasterId = pdr.PoDetail.ItemMasterId
        }).ToList();

        var pickTicketLines = cart.CurrentCartPickTicketLines.Select(ptl => new HomeGeneralSearchPickTicketLine
        {
          Id = ptl.Id,
          PickTicketId = ptl.PickTicketId,
          LineNumber = ptl.LineNumber,
          ItemNumber = ptl.ItemMaster.ItemNumber,
          OrderNumber = ptl.PickTicket.Order.OrderNumber,
          Quantity = ptl.Quantity,
          Batch = ptl.PickTicket.Batch?.Name ?? string.Empty
        }).ToList();

        // Every consolidation line is tagged with this cart's label.
        var consolidationLines = cart.CurrentCartConsolidationLines.Select(ptcl => new HomeGeneralSearchConsolidationLine
        {
          Id = ptcl.Id,
          ConsolidationId = ptcl.ConsolidationId,
          LineNumber = ptcl.LineNumber,
          ItemNumber = ptcl.ItemMaster.ItemNumber,
          OrderNumber = ptcl.Consolidation.Order.OrderNumber,
          Quantity = ptcl.Quantity,
          Cart = cart.Label
        }).ToList();

        // Cart types are joined with ", " from each value's ToString, or empty text when the cart
        // has none.
        return new HomeGeneralSearchResponse()
        {
          Type = Enums.GeneralSearchType.Cart,
          Result = new HomeGeneralSearchCart
          {
            Id = cart.Id,
            Label = cart.Label,
            CartTypes = !cart.CartTypes.Any() ? string.Empty : string.Join(", ", cart.CartTypes.Select(x => x.ToString())),
            PickTicketLines = pickTicketLines,
            ConsolidationLines = consolidationLines,
            PoDetails = poDetails
          }
        };
      }

      // Fifth, check if the data matches against an OrderNumber
      var order = await _db.SalesOrders
        .AsNoTracking()
        .Include(o => o.PickTickets).ThenInclude(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.ItemMaster)
        .Include(o => o.PickTickets).ThenInclude(pt => pt.PickTicketLines).ThenInclude(ptl => ptl.CurrentCart)
        .Include(o => o.PickTickets).ThenInclude(pt => pt.Batch)
        .Include(o => o.PickTickets).ThenInclude(pt => pt.CartCompartment)
        .AsSplitQuery()
        .FirstOrDefaultAsync(o => o.OrderNumber.ToUpper() == data.ToUpper())
        .ConfigureAwait(false);

      // Exact order number match: flattens the lines of all the order's pick tickets into one
      // list.
      if (order is not null)
      {
        // Cart text uses BuildCartLabel only when the ticket has a compartment; otherwise it is
        // the raw cart label, which is null when the line is on no cart.
        var pickTicketLines = order.PickTickets.SelectMany(c => c.PickTicketLines
          .Select(ptl => new HomeGeneralSearchPickTicketLine
          {
            Id = ptl.Id,
            PickTicketId = ptl.PickTicketId,
            LineNumber = ptl.LineNumber,
            ItemNumber = ptl.ItemMaster.ItemNumber,
            OrderNumber = order.OrderNumber,
            Quantity = ptl.Quantity,
            Cart = c.CartCompartment is not null
              ? $"{BuildCartLabel(ptl.CurrentCart?.Label, c.CartCompartment.CompartmentName)}"
              : ptl.CurrentCart?.Label,
            Batch = c.Batch?.Name ?? string.Empty,
            PickTicketNumber = c.PickTicketNumber,
            PickStatus = (int)ptl.PickStatus,
          })).ToList();

        return new HomeGeneralSearchResponse()
        {
          Type = Enums.GeneralSearchType.Order,
          Result = new HomeGeneralSearchOrder
          {
            Id = order.Id,
            OrderNumber = order.OrderNumber,
            OrderStatus = (int)order.Status,
            PickTicketLines = pickTicketLines
          }
        };
      }

      // The partial stage uses the original text, not the alias-rewritten value, and matches it as
      // a substring of the item number or the non-null description. Results are sorted by item
      // number and capped at 50.
      var upperSearchText = searchText.ToUpper();

      // Sixth, check if Item # or Item Description is similar as search text
      var results = await _db.ItemMasters
        .AsNoTracking()
        .Where(i => i.ItemNumber.ToUpper().Contains(upperSearchText) ||
            (i.ItemDescription != null && i.ItemDescription.ToUpper().Contains(upperSearchText)))
        .OrderBy(i => i.ItemNumber)
        .Take(50)
        .Select(i => new HomeGeneralSearchAliasItem
        {
          Id = i.Id,
          ItemNumber = i.ItemNumber,
          ItemDescription = i.ItemDescription,
          ImageUrl = i.ImageUrl,
        })
        .ToListAsync()
        .ConfigureAwait(false);

      // A single partial match passes its item number to GetSearchResponseAsync and returns that
      // call's result.
      if (results.Count == 1)
        return await GetSearchResponseAsync(results[0].ItemNumber).ConfigureAwait(false);

      // Two to fifty matches return a list for the caller to choose from, with Id 0 and the
      // original search text as the value.
      if (results.Count != 0)
      {
        return new HomeGeneralSearchResponse()
        {
          Type = Enums.GeneralSearchType.MultipleItems,
          Result = new HomeGeneralSearchItems
          {
            Id = 0,
            Value = searchText,
            Items = results
          }
        };
      }

      // No results found
      return Error.NotFound("General.NotFound", $"No results found for {data}");
    }
  }
}
