using ErrorOr;
using LinqKit;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Picking.Models;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.SalesOrders.Core;
using CYNOTIA.Mgr.Services.Users;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService(
    ManagerContext db,
    ILogger<PickingService> logger,
    IPublisher mediatorService,
    ILocationService storageLocationService,
    IInventoryService stockService,
    IUserService userService,
    IAppSettingsService appSettingsService,
    ICartService cartService,
    ISalesOrderService salesOrderService,
    IPickTicketCreateService pickTicketCreateService
) : IPickingService
{
    private readonly ManagerContext _db = db;
    private readonly IPublisher _publisher = mediatorService;
    private readonly ILocationService _locationService = storageLocationService;
    private readonly IUserService _userService = userService;
    private readonly IAppSettingsService _appSettingsService = appSettingsService;
    private readonly ICartService _cartService = cartService;
    private readonly ISalesOrderService _salesOrderService = salesOrderService;
    private readonly IPickTicketCreateService _pickTicketCreateService = pickTicketCreateService;

    /// <summary>
    /// For each exception line, pending matches are completed as split picks at locationId and
    /// other open matches get OverridePickLocation set. The result is locationId, or 0 when it is
    /// null.
    /// </summary>
    public async Task<ErrorOr<int>> OverrideLocationsSuggested(List<PickExceptionLine> pickExceptionLines,
        int? locationId, int userId, int deviceId)
    {
        var overridenIds = new Dictionary<Guid, Guid>();
        var toOverrideLocationLineIds = new List<Guid>();
        var errors = new List<Error>();
        foreach (var exceptionLine in pickExceptionLines)
        {
            // Completed and suspended lines are never touched. A given LineId matches on the id
            // alone; otherwise the match is ticket, item and current pick location.
            var lines = await _db.PickTicketLines
                .AsNoTracking()
                .Where(l => l.PickStatus != PickStatus.Picked && l.PickStatus != PickStatus.Suspended)
                .Where(exceptionLine.LineId.HasValue ?
                    (Expression<Func<PickTicketLine, bool>>)(ptl => exceptionLine.LineId != null && ptl.Id == exceptionLine.LineId) :
                    ptl => ptl.PickTicketId == exceptionLine.PickTicketId &&
                            ptl.ItemMasterId == exceptionLine.ItemId &&
                            ptl.PickLocationId == exceptionLine.CurrentLocationId)
                .Select(od => new
                {
                    od.PickTicketId,
                    LineId = od.Id,
                    od.PickStatus
                })
                .ToArrayAsync()
                .ConfigureAwait(false);

            if (lines.Length == 0)
            {
                errors.Add(Error.NotFound(
                    "General.NotFound",
                    "No lines not found for pick ticket"));
                continue;
            }

            foreach (var line in lines)
            {
                if (line.PickStatus == PickStatus.NotPicked)
                {
                    // Only one pending line is kept per pick ticket, so a later pending line on
                    // the same ticket replaces an earlier one.
                    overridenIds[line.PickTicketId] = line.LineId;
                }
                else
                {
                    toOverrideLocationLineIds.Add(line.LineId);
                }
            }
        }

        if (toOverrideLocationLineIds.Count > 0)
        {
            // This runs as one set-based UPDATE against the database and does not go through the
            // change tracker.
            await _db.PickTicketLines
                .Where(od => toOverrideLocationLineIds.Contains(od.Id))
                .ExecuteUpdateAsync(calls =>
                    calls.SetProperty(l => l.OverridePickLocation, locationId))
                .ConfigureAwait(false);
        }

        if (overridenIds.Count != 0)
        {
            foreach (var item in overridenIds)
            {
                // A null locationId becomes LocationId 0, while SplitPickLocationId stays null.
                var result = await CompleteSplitPickAsync(new CompletePick
                {
                    PickTicketId = item.Key,
                    LineId = item.Value,
                    LocationId = locationId.GetValueOrDefault(),
                    SplitPickLocationId = locationId,
                    UserId = userId,
                    DeviceId = deviceId
                });
                if (result.IsError)
                {
                    errors.AddRange(result.Errors);
                }
            }
        }

        return locationId.GetValueOrDefault();
    }

    /// <summary>
    /// Corrects picked quantities on open lines. Pending lines are completed as split picks. Lines
    /// over the ordered amount are flagged and force-completed. Lotted lines are completed against
    /// the Suspense location, and not-located lines are assigned to the Found location.
    /// </summary>
    public async Task<ErrorOr<Success>> OverridePickedQuantities(List<PickExceptionLine> pickExceptionLines,
        bool splitPartialPicks, int userId)
    {
        var toSkipSplitPickLineIds = new List<Guid>();
        var overridenIds = new Dictionary<Guid, List<Guid>>();
        var errors = new List<Error>();
        var keyedLocations = new Dictionary<Guid, (Guid IdForLocation, Guid LocationId)>();
        var assignments = new Dictionary<Guid, List<Guid>>();
        var user = await _db.Users.FirstOrDefaultAsync(x => x.Id == userId).ConfigureAwait(false);
        foreach (var exceptionLine in pickExceptionLines)
        {
            // With a LineId the match still requires the same ticket and item. Without one it
            // falls back to the current pick location.
            var lines = await _db.PickTicketLines
                .AsNoTracking()
                .Where(l => l.PickStatus != PickStatus.Picked && l.PickStatus != PickStatus.Suspended)
                .Where(exceptionLine.LineId.HasValue ?
                    (Expression<Func<PickTicketLine, bool>>)(l => l.PickTicketId == exceptionLine.PickTicketId && l.ItemMasterId == exceptionLine.ItemId &&
                         l.Id == exceptionLine.LineId)
                    : l => l.PickTicketId == exceptionLine.PickTicketId && l.ItemMasterId == exceptionLine.ItemId &&
                           l.PickLocationId == exceptionLine.CurrentLocationId)
                .Select(l => new
                {
                    Id = l.Id,
                    PickTicketId = l.PickTicketId,
                    ItemId = l.ItemMasterId,
                    LocationId = l.PickLocationId,
                    PickedQuantity = l.PickedQuantity,
                    ToPickQuantity = l.ToPickQuantity,
                    OrderedQuantity = l.OrderedQuantity,
                    RowVersion = l.RowVersion,
                    PickStatus = l.PickStatus
                })
                .ToArrayAsync()
                .ConfigureAwait(false);

            if (lines.Length == 0)
            {
                errors.Add(Error.NotFound(
                    "General.NotFound", 
                    "No lines not found for pick ticket"));
                continue;
            }
            // This checks only the first lotted or partially lotted line. With none, the lifted
            // comparison against null is false. Example: ordered 10, picked 4, exception 3 gives 7
            // < 10, so the check is true.
            var pickingForLots = lines.FirstOrDefault(l =>
                                         l.PickStatus == PickStatus.Lotted ||
                                         l.PickStatus == PickStatus.PartiallyLotted)?
                                     .OrderedQuantity >
                                 exceptionLine.PickedQuantity + exceptionLine.ExceptionQuantity;
            if(pickingForLots)
            {
                var logpickingForLots = false;
                for (var i = 0; i < lines.Length; i++)
                {
                    var l = lines[i];
                    if (l.PickStatus == PickStatus.Lotted
                        || l.PickStatus == PickStatus.PartiallyLotted)
                    {
                        logpickingForLots = true;
                        // The records are immutable, so the copy is written back into the array.
                        // The following loop then sees zero quantities and Picking status, which
                        // also keeps these lines out of the lotted switch case.
                        l = l with
                        {
                            PickedQuantity = 0,
                            ToPickQuantity = 0,
                            PickStatus = PickStatus.Picking
                        };
                        lines[i] = l;
                    }
                }
                if (logpickingForLots)
                {
                    logger.LogWarning("Picking for lots is not supported yet. Total prev picked reset to 0");
                }
            }
            

            foreach (var line in lines)
            {
                if (line.PickStatus == PickStatus.NotPicked)
                {
                    overridenIds.TryAdd(line.PickTicketId, []);
                    overridenIds[line.PickTicketId].Add(line.Id);
                    continue;
                }

                // Example: ordered 10, picked 8 and exception 3 gives 11 > 10. The line gets an
                // error and is still force-completed through toSkipSplitPickLineIds.
                if (line.OrderedQuantity < (exceptionLine.PickedQuantity + exceptionLine.ExceptionQuantity))
                {
                    var response = GeneratePickToQuantityDiscrepancyError(exceptionLine,
                        line.OrderedQuantity, line.ToPickQuantity, line.PickedQuantity);

                    // A discrepancy error is added once per error code, not once per line.
                    if (errors.All(e => e.Code != response.Code))
                    {
                        errors.Add(response);
                    }

                    toSkipSplitPickLineIds.Add(line.Id);
                    continue;
                }

                switch (line.PickStatus)
                {
                    case PickStatus.Lotted or PickStatus.PartiallyLotted:
                    {
                        // Lotted lines are keyed to the Suspense location and then completed in
                        // bulk, never assigned one by one.
                        var keyedLocationKey =
                            StorageLocationConstants.IdForLocations[StorageLocationConstants.Type.Suspense];
                        var keyedLocation = await storageLocationService.GetByKeyAsync(keyedLocationKey);
                        if (keyedLocation.IsError)
                        {
                            errors.Add(Error.NotFound(
                                "General.NotFound", 
                                $"Location with key '{keyedLocationKey}' not found"));
                            // Inside the switch, continue moves on to the next line, so this line
                            // is neither keyed nor completed.
                            continue;
                        }

                        // The keyed location is stored per pick ticket, so the last line processed
                        // for a ticket decides it.
                        keyedLocations[line.PickTicketId] = (keyedLocationKey, keyedLocation.Value.Id);
                        toSkipSplitPickLineIds.Add(line.Id);

                        break;
                    }
                    case PickStatus.NotLocated:
                    {
                        // Not-located lines are keyed to the Found location and queued for
                        // assignment, not bulk completion.
                        var keyedLocationKey =
                            StorageLocationConstants.IdForLocations[StorageLocationConstants.Type.Found];
                        var keyedLocation = await storageLocationService.GetByKeyAsync(keyedLocationKey);
                        if (keyedLocation.IsError)
                        {
                            errors.Add(Error.NotFound(
                                "General.NotFound", 
                                $"Location with key '{keyedLocationKey}' not found"));
                            continue;
                        }

                        keyedLocations[line.PickTicketId] = (keyedLocationKey, keyedLocation.Value.Id);
                        assignments.TryAdd(line.PickTicketId, []);
                        assignments[line.PickTicketId].Add(line.Id);

                        break;
                    }
                }
            }
        }

        foreach (var loc in keyedLocations)
        {
            var locationId = loc.Value.LocationId;
            // Tickets that only have lotted lines have no assignments and are skipped here.
            if (!assignments.TryGetValue(loc.Key, out var lineIds))
            {
                continue;
            }

            foreach (var lineId in lineIds)
            {
                var result = await AssignLocationAsync(locationId, loc.Key, lineId);
                if (result.IsError)
                {
                    errors.AddRange(result.Errors);
                }
            }
        }

        if (toSkipSplitPickLineIds.Count > 0)
        {
            // This bulk update sets both quantities to OrderedQuantity and marks the lines
            // Completed, outside the change tracker.
            await _db.PickTicketLines
                .Where(od => toSkipSplitPickLineIds.Contains(od.Id))
                .ExecuteUpdateAsync(calls => calls
                    .SetProperty(pt => pt.ToPickQuantity, pt => pt.OrderedQuantity)
                    .SetProperty(pt => pt.PickedQuantity, pt => pt.OrderedQuantity)
                    .SetProperty(pt => pt.PickStatus, PickStatus.Picked))
                .ConfigureAwait(false);
        }

        foreach (var overridden in overridenIds)
        {
            foreach (var lineId in overridden.Value)
            {
                // LocationId 0 and a null SplitPickLocationId are passed for every pending line,
                // unlike OverrideLocationsSuggested, which passes its location.
                var completePick = new CompletePick
                {
                    PickTicketId = overridden.Key,
                    LineId = lineId,
                    LocationId = default,
                    SplitPickLocationId = null,
                    UserId = userId,
                    DeviceId = default!
                };
                var result = await CompleteSplitPickAsync(completePick);
                if (result.IsError)
                {
                    errors.AddRange(result.Errors);
                }
            }
        }

        // Failures gathered from every stage come back together. The updates and completions that
        // succeeded stay applied.
        return errors.Count != 0 ? errors : Result.Success;
    }
}
