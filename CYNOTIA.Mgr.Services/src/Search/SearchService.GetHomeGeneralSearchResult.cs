/*
 * Resolves a home search string to warehouse records by trying lookups in a fixed order: pick
 * ticket code, lot number, then pallet barcode when a setting allows it. Each of these returns as
 * soon as it finds something. If none hit, the item number and item alias lookups run, and their
 * hits are gathered into a list inside one outer response. All queries share one database context
 * created at the start.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using System.Globalization;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Search;
using CYNOTIA.Mgr.Services.Mgr;
using CYNOTIA.Mgr.Services.Search.Models;
using CYNOTIA.Mgr.Services.Search.Models.Enums;

namespace CYNOTIA.Mgr.Services.Search;

public partial class SearchService : ISearchService
{
    /// <summary>
    /// Search must not be null, since Trim is called on it directly; callers read the response Type
    /// to know how to cast Result.
    /// </summary>
    public async Task<ErrorOr<HomeGeneralSearchResponse>> GetHomeGeneralSearchResultAsync(string search)
    {
        var context = await dbContextExFactory.CreateMgrDbContextAsync();

        // Trimming first means " PT0001234 " still passes the pattern and the exact-match lookups
        // below.
        search = search.Trim();

        // Only PT followed by exactly seven digits qualifies, e.g. PT0001234; PT123 or pt0001234
        // fails the case-sensitive pattern and goes on to the lot check.
        const string regExPickTicket = "^PT\\d{7}$";
        if (System.Text.RegularExpressions.Regex.Match(search, regExPickTicket).Success)
        {
            // Both sides are upper-cased so the code comparison ignores case; each line of the
            // matching ticket becomes one result row.
            var pickTicketLineSearch = await context.PickTicketLines
                .Include(x => x.PickTicket)
                .Where(x => x.PickTicket!.Code!.ToUpper() == search.ToUpper())
                .Select(x => new HomeGeneralSearchPickTicketLine
                {
                    Id = x.Id,
                    PickTicketCode = x.PickTicket!.Code!,
                    ItemNumber = x.ItemMaster!.Number!,
                })
                .ToListAsync();

            // A well-formed code with no lines is not returned and falls through to the later
            // lookups.
            if (pickTicketLineSearch.Count > 0)
            {
                var response = new HomeGeneralSearchResponse
                {
                    Type = GeneralSearchType.PickTicket,
                    Result = pickTicketLineSearch,
                };
                return response;
            }
        }

        // Lot numbers are matched as digits, a dash, and the current warehouse id: with warehouse
        // id 5, 1234-5 matches while 1234-6 skips this branch.
        if (System.Text.RegularExpressions.Regex.Match(search, @"^\d+-" + $"{WarehouseContext.CurrentWarehouseId}" + "$").Success)
        {
            // A location without a zone shows N/A, and dates use the invariant culture so their
            // text does not change with the server locale.
            var inventorySearch = await context.Inventories
                .Where(x => x.LotNumber!.ToUpper() == search.ToUpper())
                .Select(x => new HomeGeneralSearchInventory
                {
                    RowId = x.Id,
                    InventoryId = x.Id,
                    ItemNumber = x.ItemMasterNavigation!.Number!,
                    LocationName = x.Location.Name!,
                    Zone = x.Location.Zone != null ? x.Location.Zone.Code! : "N/A",
                    LotNumber = x.LotNumber!,
                    LotExpirationDateTime = x.LotExpirationDateTime.HasValue ? x.LotExpirationDateTime.Value.ToString(DateTimeFormatInfo.InvariantInfo) : string.Empty,
                    Quantity = x.Quantity,
                    CreatedDateTime = x.CreatedDateTime.ToString(DateTimeFormatInfo.InvariantInfo),
                    UpdatedDateTime = x.UpdatedDateTime.ToString(DateTimeFormatInfo.InvariantInfo)
                })
                .ToListAsync();

            if (inventorySearch.Count > 0)
            {
                var response = new HomeGeneralSearchResponse
                {
                    Type = GeneralSearchType.Inventory,
                    Result = inventorySearch,
                };
                return response;
            }
        }

        // The setting comes back as a string; anything that does not parse as a boolean counts as
        // false and skips the pallet lookup.
        var palletIsSearchable = bool.TryParse(await mediator.Send(new Mgr.SearchableOnWorkhub()), out var isSearchable);

        if (palletIsSearchable && isSearchable)
        {
            // Barcode is compared by plain equality, unlike the upper-cased checks above, and only
            // the first matching pallet is used.
            var palletSearch = await context.ReceivingPallets
              .Where(x => x.Barcode == search)
              .Select(x => new
              {
                  x.ReceivingOrderDetail.ReceivingOrder!.PoNumber,
                  ItemNumber = x.ReceivingOrderDetail.ItemMaster!.Number,
              })
              .FirstOrDefaultAsync();

            if (palletSearch != default)
            {
                var response = new HomeGeneralSearchResponse
                {
                    Type = GeneralSearchType.Pallet,
                    Result = new { palletSearch.PoNumber, palletSearch.ItemNumber },
                };
                return response;
            }
        }

        // Item and alias hits share this list, so a string that is both an item number and an
        // alias yields several entries.
        var itemMasterResponse = new List<HomeGeneralSearchResponse>();
        // This query only finds the item's Id, which then drives the detailed projection below.
        var itemMasterSearch = await context.ItemMasters
            .Where(x => x.Number == search)
            .FirstOrDefaultAsync();

        if (itemMasterSearch != null)
        {
            // Builds the full item card in one query: aliases sorted by description then number,
            // and inventory rows formatted as in the lot search. A missing category or home
            // location shows N/A.
            var itemMaster = await context.ItemMasters
                .Include(x => x.ItemAliases)
                .Include(x => x.Inventories)
                .Include(x => x.AssociatedPickTicketLines)
                .Include(x => x.AssociatedInProcessInventories)
                .Where(x => x.Id == itemMasterSearch.Id)
                .Select(x => new HomeGeneralSearchItemMaster
                {
                    Id = x.Id,
                    ItemNumber = x.Number!,
                    ItemDescription = x.Description,
                    Category = x.ProductCategory != null ? x.ProductCategory.Description : "N/A",
                    HomeLocation = x.BuildLineHomeLocationId != null ? x.BuildLineHomeLocation!.Name! : "N/A",
                    ImageUrl = x.ImagesUrl,

                    ItemAliases = x.ItemAliases.Select(y => new HomeGeneralSearchItemAlias
                    {
                        Description = y.Description,
                        Number = y.Number
                    }).OrderBy(y => y.Description).ThenBy(y => y.Number).ToList(),

                    Inventories = x.Inventories.Select(y => new HomeGeneralSearchInventory
                    {
                        RowId = y.Id,
                        InventoryId = y.Id,
                        ItemNumber = y.ItemMasterNavigation!.Number!,
                        LocationName = y.Location.Name!,
                        Zone = y.Location.Zone != null ? y.Location.Zone.Code! : "N/A",
                        LotNumber = y.LotNumber!,
                        LotExpirationDateTime = y.LotExpirationDateTime.HasValue ? y.LotExpirationDateTime.Value.ToString(DateTimeFormatInfo.InvariantInfo) : string.Empty,
                        Quantity = y.Quantity,
                        CreatedDateTime = y.CreatedDateTime.ToString(DateTimeFormatInfo.InvariantInfo),
                        UpdatedDateTime = y.UpdatedDateTime.ToString(DateTimeFormatInfo.InvariantInfo)
                    }).ToList(),

                    PickTicketLines = x.AssociatedPickTicketLines.Select(y => new HomeGeneralSearchPickTicketLine
                    {
                        Id = y.Id,
                        PickTicketCode = y.PickTicket!.Code!,
                        ItemNumber = y.ItemMaster!.Number!,
                        LineState = y.LineStateId.ToString(),
                        PickedQuantity = y.PickedQuantity,
                        OpenQuantity = y.OpenQuantity
                    }).ToList(),

                    InProcessInventories = x.AssociatedInProcessInventories.Select(y => new HomeGeneralSearchInProcessInventory
                    {
                        RowId = y.Id,
                        LocationName = y.Location.Name!,
                        InProcessType = (int)y.InventoryInProcessTypeId,
                        Quantity = y.Quantity,
                    }).ToList()
                })
                .FirstOrDefaultAsync();

            if (itemMaster != null)
            {
                // An item with no aliases, inventory, pick ticket lines or in-process rows is left
                // out, so even an exact item match can give an empty list.
                if (itemMaster.Inventories.Count > 0 || itemMaster.PickTicketLines.Count > 0 || itemMaster.ItemAliases.Count > 0 || itemMaster.InProcessInventories.Count > 0)
                {
                    itemMasterResponse.Add(new HomeGeneralSearchResponse
                    {
                        Type = GeneralSearchType.Item,
                        Result = itemMaster,
                    });
                }
            }
        }

        // Each alias with this exact number adds its own entry, with the alias number plus fields
        // of its owning item.
        var itemAliasSearch = await context.ItemAliases.Where(x => x.Number == search)
            .Select(x => new
            {
                x.Number,
                x.ItemMaster,
            })
            .ToListAsync();

        if (itemAliasSearch.Count > 0)
        {
            foreach (var itemAlias in itemAliasSearch)
            {
                itemMasterResponse.Add(new HomeGeneralSearchResponse
                {
                    Type = GeneralSearchType.ItemAlias,
                    Result = new
                    {
                        itemAlias.Number,
                        itemAlias.ItemMaster!.Id,
                        itemAlias.ItemMaster!.ImagesUrl,
                        ItemNumber = itemAlias.ItemMaster!.Number,
                        itemAlias.ItemMaster!.Description,
                        itemAlias.ItemMaster!.LabelDescription,
                        itemAlias.ItemMaster!.OuterBarcode,
                        itemAlias.ItemMaster!.UOMDescription,
                        itemAlias.ItemMaster!.ProductAttribute,
                    },
                });
            }
        }

        // Type is left at its enum default; Result is the collected list, which is empty when
        // nothing matched.
        return new HomeGeneralSearchResponse
        {
            Result = itemMasterResponse,
        };
    }
}
