/*
 * Runs one free-text search across many warehouse tables and collects every kind of hit into a
 * single HomeGeneralSearchResponse. GetSearchResponseAsync trims and upper-cases the input once.
 * It then awaits a series of lookups one after another on the shared ManagerContext, most matching
 * a name, number, description or label by case-insensitive substring, and copies the hits into
 * flat response objects. A few lookups differ: sales orders match on the whole order number, and
 * the UPC and location lookups receive the raw input. The list of cart-type names is filled in
 * whatever the search text. BuildCartLabel joins a cart label and compartment name for the
 * order-number results.
 */
using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Search.Models;

namespace CYNOTIA.Mgr.Services.Search;



public class SearchService : ISearchService
{
    /// <summary>
    /// Shared by every query in the search, which is why each query is awaited before the next
    /// starts: a single EF Core DbContext does not allow concurrent operations.
    /// </summary>
    private readonly ManagerContext _db;
    private readonly ILocationService _locationService;

    public SearchService(ManagerContext db, ILocationService locationService)
    {
        _db = db;
        _locationService = locationService;
    }

    /// <summary>
    /// Returns a validation error only for null or blank input; otherwise it always returns the
    /// response. Sections with no hits leave their response property as the response constructor
    /// set it.
    /// </summary>
    public async Task<ErrorOr<HomeGeneralSearchResponse>> GetSearchResponseAsync(string data)
    {
        // IsNullOrWhiteSpace covers null, empty and all-space input, so the Trim below never runs
        // on null.
        if (string.IsNullOrWhiteSpace(data))
            return Error.Validation("SearchService.EmptyData", "Search data is required.");

        var response = new HomeGeneralSearchResponse();
        // For example, "  po12 " becomes "PO12". Each query upper-cases the column too, so "Po12x"
        // in the database still matches.
        var upperSearchText = data.Trim().ToUpperInvariant();

        // 1. Resolve item aliases
        var itemAliases = await _db.ItemAliases
            .AsNoTracking()
            .Where(a => a.Alias.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        // Each property is assigned only when its query returned rows, so an empty section stays
        // at its initial value rather than becoming an empty list.
        if (itemAliases.Count != 0)
        {
            response.ItemAliasItem = itemAliases.Select(a => new HomeGeneralSearchAliasItem
            {
                Id = a.Id,
                Alias = a.Alias,
                ItemMasterId = a.ItemMasterId
            }).ToList();
        }

        // 2. Item metadata by lookup types
        var labels = await _db.ItemMetadataLabels
            .AsNoTracking()
            .Where(l => l.Description.ToUpper().Contains(upperSearchText) ||
                        l.Abbreviation.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (labels.Count != 0)
        {
            // Description and abbreviation are used only for matching; the response carries just
            // each label's Value.
            response.Label = labels.Select(l => l.Value).ToList();
        }

        // Size dimensions use the same rule as labels: a match on description or abbreviation
        // returns only Value.
        var sizeDims = await _db.ItemMetadataSizeDims
            .AsNoTracking()
            .Where(d => d.Description.ToUpper().Contains(upperSearchText) ||
                        d.Abbreviation.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (sizeDims.Count != 0)
        {
            response.SizeDim = sizeDims.Select(d => d.Value).ToList();
        }

        // Colours use the same rule as labels and size dimensions.
        var colors = await _db.ItemMetadataColors
            .AsNoTracking()
            .Where(c => c.Description.ToUpper().Contains(upperSearchText) ||
                        c.Abbreviation.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (colors.Count != 0)
        {
            response.Color = colors.Select(c => c.Value).ToList();
        }

        // 3. Inventory rows by location name
        var inventories = await _db.Inventories
            .AsNoTracking()
            .Include(i => i.Location)
            .Include(i => i.ItemMaster)
            .Where(i => i.LocationId != null &&
                        (i.Location != null && i.Location.Name.ToUpper().Contains(upperSearchText)))
            .ToListAsync()
            .ConfigureAwait(false);

        if (inventories.Count != 0)
        {
            // The checked casts throw OverflowException when a quantity does not fit in an int,
            // and this fails the whole search rather than wrapping. PackagingQuantity treats a
            // UnitsPerCarton of 0 or 1 as 1: Quantity 5 with 12 per carton gives 60, and Quantity
            // 5 with 0 per carton gives 5.
            response.Inventories = inventories.Select(inv => new HomeGeneralSearchInventory
            {
                Id = inv.Id,
                LocationId = inv.LocationId ?? 0,
                Location = inv.Location?.Name ?? string.Empty,
                ItemNumber = inv.ItemMaster?.ItemNumber ?? string.Empty,
                LpnQuantity = checked((int)inv.Quantity),
                CaseQuantity = checked((int)inv.UnitsPerCarton),
                PackagingQuantity = checked(
                    (int)inv.Quantity * (inv.UnitsPerCarton <= 1 ? 1 : (int)inv.UnitsPerCarton)),
                IsActive = inv.IsActive
            }).ToList();
        }

        // 4. Batch matches
        var batches = await _db.Batches
            .AsNoTracking()
            .Where(b => b.Name.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (batches.Count != 0)
        {
            // Missing minimum or maximum temperatures are reported as 0. Humidity values are cast
            // to int, so any fractional part is dropped.
            response.Batches = batches.Select(b => new HomeGeneralSearchBatch
            {
                Id = b.Id,
                BatchNo = b.Name,
                BirdCount = b.BirdCount,
                TemperatureMin = b.MinTemp ?? 0,
                TemperatureMax = b.MaxTemp ?? 0,
                HumidityMin = (int)b.MinHumidity,
                HumidityMax = (int)b.MaxHumidity
            }).ToList();
        }

        // 5. Location object
        var location = await _locationService.GetLocationByNameAsync(data).ConfigureAwait(false);
        // The location service receives the original input, not the trimmed, upper-cased form. A
        // hit is wrapped in a one-element list.
        if (location is not null)
        {
            response.Locations = new List<Dom.Entities.Location> { location };
        }

        // 7. PO numbers -> PO details
        var poReceipts = await _db.PoDetailReceipts
            .AsNoTracking()
            .Include(p => p.PoDetail)
                .ThenInclude(d => d.PoHeader)
            .Include(p => p.PoDetail)
                .ThenInclude(d => d.ItemMaster)
            .Where(p => p.PoDetail.PoHeader.PoNumber.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (poReceipts.Count != 0)
        {
            // There is one entry per receipt row, so a PO received in three receipts yields three
            // entries. Each entry carries that receipt's Id and ReceivedQuantity, not the ordered
            // quantity.
            response.PoDetails = poReceipts.Select(p => new HomeGeneralSearchPoDetail
            {
                Id = p.Id,
                PoNumber = p.PoDetail.PoHeader.PoNumber,
                ItemNumber = p.PoDetail.ItemMaster.ItemNumber,
                Quantity = p.ReceivedQuantity
            }).ToList();
        }

        // 8. PickTicketLines by order number or item number
        var pickTicketLines = await _db.PickTicketLines
            .AsNoTracking()
            .Include(ptl => ptl.PickTicket)
                .ThenInclude(pt => pt.Order)
            .Include(ptl => ptl.PickTicket)
                .ThenInclude(pt => pt.Batch)
            .Include(ptl => ptl.ItemMaster)
            .Where(ptl =>
                    ptl.PickTicket.Order.OrderNumber.ToUpper().Contains(upperSearchText)
                    || ptl.ItemMaster.ItemNumber.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (pickTicketLines.Count != 0)
        {
            // A line matches when either its order number or its item number contains the text. A
            // ticket without a batch reports an empty Batch.
            response.PickTicketLines = pickTicketLines.Select(ptl => new HomeGeneralSearchPickTicketLine
            {
                Id = ptl.Id,
                PickTicketId = ptl.PickTicketId,
                LineNumber = ptl.LineNumber,
                OrderNumber = ptl.PickTicket.Order.OrderNumber,
                ItemNumber = ptl.ItemMaster.ItemNumber,
                Quantity = ptl.Quantity,
                Batch = ptl.PickTicket.Batch?.Name ?? string.Empty,
                PickTicketNumber = ptl.PickTicket.PickTicketNumber,
                PickStatus = (int)ptl.PickStatus
            }).ToList();
        }

        // 9. PickTicketConsolidationLines by order number or item number
        var consolidationLines = await _db.PickTicketConsolidationLines
            .AsNoTracking()
            .Include(cl => cl.Consolidation)
                .ThenInclude(c => c.Order)
            .Include(cl => cl.ItemMaster)
            .Where(cl =>
                    cl.Consolidation.Order.OrderNumber.ToUpper().Contains(upperSearchText)
                    || cl.ItemMaster.ItemNumber.ToUpper().Contains(upperSearchText))
            .ToListAsync()
            .ConfigureAwait(false);

        if (consolidationLines.Count != 0)
        {
            // Consolidation lines follow the same either-field match as pick ticket lines, and add
            // the consolidation number.
            response.ConsolidationLines = consolidationLines.Select(cl => new HomeGeneralSearchConsolidationLine
            {
                Id = cl.Id,
                LineNumber = cl.LineNumber,
                OrderNumber = cl.Consolidation.Order.OrderNumber,
                ItemNumber = cl.ItemMaster.ItemNumber,
                Quantity = cl.Quantity,
                ConsolidationNumber = cl.Consolidation.PickTicketConsolidationNumber
            }).ToList();
        }

        // 10. SalesOrder by number -> Cart info + PickTicket summary
        var order = await _db.SalesOrders
            .AsNoTracking()
            .Include(o => o.CustomerDetail)
            .Include(o => o.PickTickets)
                .ThenInclude(pt => pt.Batch)
            .Include(o => o.PickTickets)
                .ThenInclude(pt => pt.CartCompartment)
            .Include(o => o.PickTickets)
                .ThenInclude(pt => pt.PickTicketLines)
                    .ThenInclude(ptl => ptl.ItemMaster)
            .Include(o => o.PickTickets)
                .ThenInclude(pt => pt.PickTicketLines)
                    .ThenInclude(ptl => ptl.CurrentCart)
            .FirstOrDefaultAsync(o => o.OrderNumber.ToUpper() == upperSearchText)
            .ConfigureAwait(false);

        // This lookup compares the whole order number rather than a substring: "PO12" matches an
        // order "po12" but not "PO123". Only the first matching order is used.
        if (order is not null)
        {
            // When an order matches, these lines replace the list set by the pick-ticket-line
            // search above. They add a Cart value built from the line's current cart label and the
            // ticket's compartment.
            response.PickTicketLines = order.PickTickets
                .SelectMany(pt => pt.PickTicketLines.Select(ptl => new HomeGeneralSearchPickTicketLine
                {
                    Id = ptl.Id,
                    PickTicketId = ptl.PickTicketId,
                    LineNumber = ptl.LineNumber,
                    ItemNumber = ptl.ItemMaster.ItemNumber,
                    OrderNumber = order.OrderNumber,
                    Quantity = ptl.Quantity,
                    Cart = BuildCartLabel(ptl.CurrentCart?.Label, pt.CartCompartment?.CompartmentName),
                    Batch = pt.Batch?.Name ?? string.Empty,
                    PickTicketNumber = pt.PickTicketNumber,
                    PickStatus = (int)ptl.PickStatus
                }))
                .ToList();

            // This is a second query against the matched order's id and keeps only one of the
            // order's pick tickets. PickTicketClosed is true exactly when a closed date is
            // present, and the nested lines are projected inside the same query.
            response.PickTicketSummary = await _db.PickTickets
                .AsNoTracking()
                .Include(pt => pt.CustomerDetail)
                .Include(pt => pt.Order)
                    .ThenInclude(o => o.SalesOrders)
                .Include(pt => pt.Order)
                    .ThenInclude(o => o.PickTickets)
                .Include(pt => pt.LpnDetails)
                .Include(pt => pt.Allocations)
                .Include(pt => pt.Batch)
                .Include(pt => pt.PickTicketLines)
                  .ThenInclude(ptl => ptl.PickTicketLineAllocations)
                .Where(pt => pt.OrderId == order.Id)
                .Select(pt => new HomeGeneralSearchPickTicketSummary
                {
                    Id = pt.Id,
                    PickTicketNumber = pt.PickTicketNumber ?? string.Empty,
                    BatchNo = pt.Batch != null ? pt.Batch.Name : null,
                    CreateDate = pt.CreatedDate,
                    ShipDate = pt.Order == null ? $"{(DateTime?)null}" : $"{(DateTime?)null}",
                    PickTicketClosed = pt.PickTicketClosedDate.HasValue,
                    PickTicketClosedDate = pt.PickTicketClosedDate,
                    TotalPickedLpns = -1,
                    IsAuditNeeded = pt.IsAuditNeeded,
                    Lines = pt.PickTicketLines
                        .Select(ptl => new HomeGeneralSearchPickTicketLine
                        {
                            Id = ptl.Id,
                            PickTicketId = ptl.PickTicketId,
                            LineNumber = ptl.LineNumber,
                            IsAuditNeeded = ptl.IsAuditNeeded,
                            Cart = ptl.CurrentCart != null ? ptl.CurrentCart.Label : null,
                            Compartment = ptl.CurrentCartCompartment != null
                                ? ptl.CurrentCartCompartment.CompartmentName
                                : null,
                            QuantityPickRequested = ptl.QuantityPickRequested,
                            CustomerItemNumber = ptl.CustomerItemNumber,
                            ItemNumber = ptl.ItemMaster.ItemNumber,
                            Quantity = ptl.Quantity,
                            CustomerSku = ptl.CustomerSku,
                            PrevPickDateTime = ptl.PrevPickDateTime,
                            PickStatus = (int)ptl.PickStatus
                        })
                        .ToList()
                })
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
        }

        // 11. Carts: label contains search, or compartment name contains search
        //     Label format "B200006973:B3" — parse compartment after ':'
        var carts = await _db.Carts
            .AsNoTracking()
            .Include(c => c.CartType)
                .ThenInclude(_CartType => _CartType.Compartments)
            .Where(c =>
                    c.Label.ToUpper().Contains(upperSearchText) ||
                    c.CartType.Compartments.Any(cc => cc.CompartmentName.ToUpper().Contains(upperSearchText)))
            .ToListAsync()
            .ConfigureAwait(false);

        // A cart matches on its own label, or on any compartment name of its cart type even if its
        // label does not contain the text.
        if (carts.Count != 0)
        {
            response.Carts = carts.Select(c =>
                {
                    var baseLabel = c.Label;
                    string? compartmentName = null;

                    // A label without ':' is returned unchanged, with a null CompartmentName.
                    if (baseLabel.Contains(':'))
                    {
                        // Only the first two pieces are used: "A:B:C" gives Label "A" and
                        // CompartmentName "B", and "C" is dropped. The compartment is trimmed but
                        // the base label is not.
                        var parts = baseLabel.Split(':');
                        baseLabel = parts[0];
                        compartmentName = parts[1].Trim();
                    }

                    // A cart is reported available only when it is active and has no current
                    // batch.
                    return new HomeGeneralSearchCart
                    {
                        Id = c.Id,
                        Label = baseLabel,
                        CompartmentName = compartmentName,
                        CartType = c.CartType.Name,
                        IsAvailable = c.CurrentBatchId == null && c.IsActive
                    };
                })
                .ToList();
        }

        // Note item = ItemMaster (UPC field) + ItemMetadata
        var imsForNote = await _db.ItemMasters
            .AsNoTracking()
            .Include(i => i.ItemMetaData)
            .Where(i => i.UniversalProductCode == data)
            .ToListAsync()
            .ConfigureAwait(false);

        // The UPC is compared to the raw, untrimmed input rather than the upper-cased text, so
        // surrounding spaces stop a match.
        if (imsForNote.Count != 0)
        {
            // When several items share the UPC, only the first returned is used for the note.
            var imForNote = imsForNote[0];

            response.Note = new HomeGeneralSearchNoteItem
            {
                Id = imForNote.Id,
                ItemNumber = imForNote.ItemNumber,
                MetaData = imForNote.ItemMetaData.Select(
                    i => new HomeGeneralSearchNoteMetaData
                    {
                        Description = i.Description,
                        Quantity = i.Quantity
                    }).ToList()
            };
        }

        // Every cart type is loaded on each call, unfiltered by the search text, so this list is
        // filled whenever any cart type exists.
        var cartTypes = await _db.CartTypes.AsNoTracking().ToListAsync().ConfigureAwait(false);

        if (cartTypes.Count != 0)
        {
            response.CartTypes = cartTypes.Select(ct => ct.Name)
                .ToList();
        }

        // The response converts implicitly to a successful ErrorOr result, even when every section
        // is empty.
        return response;

    }


    /// <summary>
    /// Joins a label and compartment with ':': ("C1", "B3") gives "C1:B3", ("C1", null) gives "C1",
    /// and a null or empty label gives an empty string whatever the compartment.
    /// </summary>
    private static string BuildCartLabel(string? cartLabel, string? compartmentName)
    {
        if (string.IsNullOrEmpty(cartLabel))
            return string.Empty;

        if (!string.IsNullOrEmpty(compartmentName))
            return cartLabel + ":" + compartmentName;

        return cartLabel;
    }

}
