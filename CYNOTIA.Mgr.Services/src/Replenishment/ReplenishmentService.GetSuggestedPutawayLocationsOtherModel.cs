/*
 * Builds a list of suggested putaway locations for one item from a request, choosing the search
 * path by the location mask. A mask matching the warehouse or allstores keyword searches all
 * eligible locations. A mask with wildcard characters is turned into a SQL LIKE pattern and used
 * to narrow the search. Any other mask yields an empty successful list. Each path composes filters
 * on an IQueryable of locations and runs one query at the end, ordered by location code. Any
 * exception is logged and returned as a failure error instead of being thrown.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Mediator;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Enums;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Enums;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Enums;
using CYNOTIA.Mgr.Services.Replenishment.Models;
using CYNOTIA.Mgr.Services.Tenancy;
using CYNOTIA.Mgr.Services.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.Replenishment;

/// <summary>
/// Implements IReplenishmentService; the dependencies come in through the primary constructor and
/// are kept in readonly fields.
/// </summary>
public class ReplenishmentService(
    ILogger<ReplenishmentService> logger
    , IUserService userService
    , ISignalRService signalRService
    , IReportService reportService
    , IAppSettingsService appSettingsService
    , IAppDistributorDbContext context
    , IRepositoryFactory repositoryFactory
    , ITenantCxtManager tranLogService
    , IItemMasterService itemMasterService
    , IInventoryService inventoryService
    , IPickProcessingService pickProcessingService
) : IReplenishmentService
{
    private readonly ILogger<ReplenishmentService> _logger = logger;
    private readonly IUserService _userService = userService;
    private readonly ISignalRService _signalRService = signalRService;
    private readonly IReportService _reportService = reportService;

    private readonly IAppSettingsService _appSettingsService = appSettingsService;
    private readonly IAppDistributorDbContext _context = context;
    private readonly IItemMasterService _itemMasterService = itemMasterService;
    private readonly IRepositoryFactory _repositoryFactory = repositoryFactory;
    private readonly IInventoryService _inventoryService = inventoryService;
    private readonly IPickProcessingService _pickProcessingService = pickProcessingService;

    /// <summary>
    /// Returns locations as ReplenPutawaySuggestedLocation values carrying the transfer mode and a
    /// presentation profile id, or a Failure error if anything throws.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<ReplenPutawaySuggestedLocation>>> GetSuggestedPutawayLocations(
        GetSuggestedPutawayLocations data)
    {
        try
        {
            // Filled at most once, on whichever mask path runs; returned empty when neither path
            // matches.
            List<ReplenPutawaySuggestedLocation> results = [];
            //Replen-54
            //    Get DefaultReceivingLocation from appSettings
            var appSettings = await this._appSettingsService.GetAppSettingsAsync().ConfigureAwait(false);
            var currentUser = await _userService.GetCurrentUserAsync().ConfigureAwait(true);
            // The item is matched by Name against the request SKU; its ItemMasterId feeds the
            // receive-inventory and last-replen-location queries below.
            var item = await _context.ItemMasters
                .Where(item => item.Name == data.SKU).FirstOrDefaultAsync().ConfigureAwait(false);

            if (data.ExcludeRoToPresentProfile)
            {
                // Runs before either mask path is checked, so it happens even when the mask later
                // leads to an empty result.
                await _inventoryService.AllocateInventoryComplete(
                    [data.InventoryId],
                    priority: SortField.InventoryRelocation,
                    CancellationToken.None,
                    availabilityRightType: EditRightForAvailability.Pick,
                    allocateRequestedQty: false).ConfigureAwait(false);
            }

            
            //get all locations using linq
            if (data.LocationMask.ToLower().Equals(nameof(Magicwords.warehouse).ToLower())
            || data.LocationMask.ToLower().Equals(nameof(Magicwords.allstores).ToLower()))
            {
                // Takes the first profile whose Transaction equals the transfer mode, in no set
                // order, or the default value when none matches.
                var presentationProfile = await _context.PresentationProfiles
                    .Where(p => p.Transaction == data.ModeOfTransfer)
                    .Select(p => p.PresentationProfileId)
                    .FirstOrDefaultAsync().ConfigureAwait(false);
                var repo = _repositoryFactory.GetRepository<Location>();
                IQueryable<Location> suggestedLocations = repo.Masked().AsQueryable();
                // Base set: store locations whose AreaCode equals their LocationCode, plus every
                // warehouse location. Nothing is sent to the database until ToListAsync at the
                // end.
                suggestedLocations = suggestedLocations.Where(
                    l => (l.SubInventoryId == SubInventoryType.Store
                        && l.AreaCode == l.LocationCode)
                     || l.SubInventoryId == SubInventoryType.Warehouse);

                if (data.SuggestMinBinLocation)
                {
                    // The min-bin restriction is applied only on this keyword path.
                    suggestedLocations = suggestedLocations.Where(l=>l.IsMinBin == true);
                }

                if (data.ExcludeRoToPresentProfile)
                {
                    // Collects locations still holding unreceived quantity for this item, e.g.
                    // ItemQuantity 10 with Current 4, Picked 3 and InTransit 2 leaves 1 > 0, so
                    // that location is excluded.
                    List<int?> roLocationIds = await _context.Inventory
                        .Masked()
                        .Where(i=>i.InventoryTypeId == InventoryType.ReceiveInventory
                        && i.ItemMasterId == item.ItemMasterId
                        && (i.ItemQuantity - (i.CurrentQuantity + i.PickedQuantity + i.InTransitQuantity) > 0)
                        && i.LocationId != null)
                        .Select(i=>i.LocationId)
                        .ToListAsync().ConfigureAwait(false);
                    // EF Core translates Contains on the in-memory list into an IN clause.
                    suggestedLocations = suggestedLocations.Where(l=> !roLocationIds.Contains(l.LocationId));
                }

                // Rack transfers drop flammable locations, then keep only rack locations that are
                // not full and can absorb the need.
                if (TransferMode.Put2Rack.Equals(data.ModeOfTransfer))
                {
                    //Get last replen location from current inventory inventory
                    suggestedLocations = suggestedLocations.Where(l => l.TemperatureType != TemperatureType.Flammable);
                    // Runs synchronously with no ordering, so the row picked is whichever the
                    // database returns first.
                    var lastPutToRackLocation = _context.Inventory.Masked().AsNoTracking().Where(i => i.ItemMasterId == item.ItemMasterId && i.LastReplenLocation != null)
                        .Select(i => i.LastReplenLocation)
                        .FirstOrDefault();
        
                    if (lastPutToRackLocation != null)
                    {
                        // Limits suggestions to locations at or after the last replen location's
                        // layout area sequence.
                        suggestedLocations = suggestedLocations.Where(p => p.LayoutAreaSequence >= lastPutToRackLocation.LayoutAreaSequence);
                    }
                    // Fill check example: CurrentFill 3, NeedQty 4, InTransitFill 2 gives 3 + 6 =
                    // 9, allowed when ConfiguredFill is 10 but not when NeedQty is 6 (11).
                    suggestedLocations = suggestedLocations.Where(l => l.RackType == RackType.Rack && l.CurrentFill < l.ConfiguredFill && ((l.CurrentFill + (int)(data.NeedQty.GetValueOrDefault(0) + l.InTransitFill)) <= l.ConfiguredFill));
                }
                else
                {
                    // Other modes keep only unassigned, empty pallet locations that can take the
                    // needed quantity plus what is in transit.
                    suggestedLocations = suggestedLocations.Where(l => l.GlocAssigned == false
            && (
                    l.SubInventoryId == SubInventoryType.Store
                    || l.SubInventoryId == SubInventoryType.Warehouse
                )
            && (
                  l.RackType == RackType.Pallet &&
                  (l.CurrentFill == 0)
                  && (l.CurrentFill + (int)(data.NeedQty.GetValueOrDefault(0) + l.InTransitFill) <= l.ConfiguredFill)
                )
            );
                }

                // This final filter also applies to the rack branch, so partly filled rack
                // locations or ones with stock in transit are dropped after all.
                var locations = await suggestedLocations.Where(l => l.CurrentFill == 0 && l.InTransitFill == 0).OrderBy(l => l.LocationCode).ToListAsync().ConfigureAwait(false);
                results.AddRange(locations.Select(l => new ReplenPutawaySuggestedLocation(l, data.ModeOfTransfer, presentationProfile)));
                return results;
            }

            // Only these checks select the wildcard path: for example "A?1" has ? only in the
            // middle, so it falls through and returns an empty list.
            if (data.LocationMask.StartsWith("%")
                || data.LocationMask.EndsWith("%")
                || data.LocationMask.StartsWith("?")
                || data.LocationMask.EndsWith("?")
                || data.LocationMask.Contains("*") || data.LocationMask.Contains("_"))
            {
                // Maps shell-style wildcards to LIKE syntax, e.g. "A1*" becomes "A1%" and "?B"
                // becomes "_B".
                var searchPattern = data.LocationMask.Replace("*", "%").Replace("?", "_");
                //Hardware pallet with avaiable qty = 0
                var hardwareProfileId = await _context.PresentationProfiles
                .Where(p => p.IsDefault && p.Transaction == TransferMode.Put2Pallet)
                .Select(p => p.PresentationProfileId)
                .FirstOrDefaultAsync().ConfigureAwait(false);
                var repo = _repositoryFactory.GetRepository<Location>();
                var availableQuantity = data.NeedQty ?? 0;
                // Finds any default Put2Pallet location matching the pattern with room after
                // picks, e.g. CurrentFill 8, PickedFill 3, NeedQty 4 gives 9 ≤ 10; it is later
                // used only as a null check.
                var isHWLocation = await _context.Locations.Masked().Where(l => l.PresentationProfileId == hardwareProfileId
                                                                            && (EF.Functions.Like(l.LocationCode, searchPattern))
                                                                            && (l.CurrentFill - l.PickedFill + availableQuantity <= l.ConfiguredFill)).FirstOrDefaultAsync().ConfigureAwait(false);
                // Same lookup as the keyword path; its value is also passed to every result.
                var presentationProfileVerified = await _context.PresentationProfiles
                    .Where(p => p.Transaction == data.ModeOfTransfer)
                    .Select(p => p.PresentationProfileId)
                    .FirstOrDefaultAsync().ConfigureAwait(false);
                IQueryable<Location> suggestedLocations = repo.Masked().AsQueryable();
                suggestedLocations = suggestedLocations.Where(
                    l => (l.SubInventoryId == SubInventoryType.Store
                        && l.AreaCode == l.LocationCode)
                     || l.SubInventoryId == SubInventoryType.Warehouse);

                // Unlike the keyword path, receive-inventory locations are excluded here only when
                // the app setting is also on.
                if (appSettings.Picking.PutAwayEnbledForReceivedUnits && data.ExcludeRoToPresentProfile)
                {
                    List<int?> roLocationIds = await _context.Inventory
                        .Masked()
                        .Where(i=>i.InventoryTypeId == InventoryType.ReceiveInventory
                        && i.ItemMasterId == item.ItemMasterId
                        && (i.ItemQuantity - (i.CurrentQuantity + i.PickedQuantity + i.InTransitQuantity) > 0)
                        && i.LocationId != null)
                        .Select(i=>i.LocationId)
                        .ToListAsync().ConfigureAwait(false);
                    suggestedLocations = suggestedLocations.Where(l=> !roLocationIds.Contains(l.LocationId));
                }

                // Default Put2Pallet profile id, compared against each location's profile in the
                // pallet filter below.
                var HWpresentationProfileId = await _context.PresentationProfiles
                .Where(p => p.IsDefault && p.Transaction == TransferMode.Put2Pallet)
                .Select(p => p.PresentationProfileId)
                .FirstOrDefaultAsync().ConfigureAwait(false);

                if (TransferMode.Put2Rack.Equals(data.ModeOfTransfer))
                {
                    //Get last replen location from current inventory inventory
                    suggestedLocations = suggestedLocations.Where(l => l.TemperatureType != TemperatureType.Flammable);
                    // The last-replen-location lower bound applies only when putaway for received
                    // units is disabled.
                    if (!appSettings.Picking.PutAwayEnbledForReceivedUnits)
                    {
                        var lastPutToRackLocation = _context.Inventory.Masked().AsNoTracking().Where(i => i.ItemMasterId == item.ItemMasterId && i.LastReplenLocation != null)
                            .Select(i => i.LastReplenLocation)
                            .FirstOrDefault();
            
                        if (lastPutToRackLocation != null)
                        {
                            suggestedLocations = suggestedLocations.Where(p => p.LayoutAreaSequence >= lastPutToRackLocation.LayoutAreaSequence);
                        }
                    }
                    // Adds the LIKE pattern to the same rack fill rule used on the keyword path.
                    suggestedLocations = suggestedLocations.Where(l => EF.Functions.Like(l.LocationCode, searchPattern) && l.RackType == RackType.Rack && l.CurrentFill < l.ConfiguredFill && ((l.CurrentFill + (int)(data.NeedQty.GetValueOrDefault(0) + l.InTransitFill)) <= l.ConfiguredFill));
                }
                else
                {
                    // Because && binds tighter than ||, a pallet location passes either through
                    // the profile branch (hardware match found, verified profile 2, default pallet
                    // profile, zero ItemQuantity) or through the empty-and-fits branch.
                    suggestedLocations = suggestedLocations.Where(l => l.GlocAssigned == false
            && (
                    l.SubInventoryId == SubInventoryType.Store
                    || l.SubInventoryId == SubInventoryType.Warehouse
                )
            && EF.Functions.Like(l.LocationCode, searchPattern)
            && (
                  l.RackType == RackType.Pallet &&
                  (isHWLocation != null && presentationProfileVerified == 2
                    && l.PresentationProfileId == HWpresentationProfileId && (l.ItemQuantity == 0)
                  || (l.CurrentFill == 0)
                  && (l.CurrentFill + (int)(data.NeedQty.GetValueOrDefault(0) + l.InTransitFill) <= l.ConfiguredFill))
                )
            );
                }

                // As on the keyword path, only locations with zero CurrentFill and zero
                // InTransitFill survive, ordered by code.
                var locations = await suggestedLocations.Where(l => l.CurrentFill == 0 && l.InTransitFill == 0).OrderBy(l => l.LocationCode).ToListAsync().ConfigureAwait(false);
                results.AddRange(locations.Select(l => new ReplenPutawaySuggestedLocation(l, data.ModeOfTransfer, presentationProfileVerified)));
                return results;
            }

            // Reached when the mask is neither a keyword nor a wildcard pattern; callers get
            // success with no locations.
            return results;
        }
        catch (Exception exception)
        {
            var message = "ReplenishmentService." + nameof(GetSuggestedPutawayLocations);
            _logger.LogError(exception, message);
            // Callers receive only this message as the error; the exception details go to the log
            // alone.
            return Error.Failure(message);
        }
    }
}
