/*
 * Overrides the suggested pick locations of pick ticket lines named by exception lines. Each
 * exception line is looked up as ticket lines not yet Picked. Lines still NotPicked are grouped
 * per ticket for a split pick, and lines in any other unpicked status are grouped for a location
 * change. The location change runs first as one set-based update, then CompleteSplitPickAsync is
 * awaited once per ticket.
 */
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
    /// other open matches get their pick location set. The result is locationId, or 0 when it is
    /// null.
    /// </summary>
    public async Task<ErrorOr<int>> OverrideLocationsSuggested(List<PickExceptionLine> pickExceptionLines,
        int? locationId, int userId, int deviceId)
    {
        // Maps pick ticket id to one line id. A later NotPicked line of the same ticket replaces
        // an earlier one, so at most one split pick is made per ticket.
        var overridenIds = new Dictionary<Guid, Guid>();
        // Ids of lines whose status is neither Picked nor NotPicked; these only get their
        // PickLocationId changed.
        var toOverrideLocationLineIds = new List<Guid>();
        var errors = new List<Error>();
        foreach (var exceptionLine in pickExceptionLines)
        {
            // Completed lines are never touched. A given LineId matches on the id alone;
            // otherwise the match is ticket, item and current pick location.
            var lines = await _db.PickTicketLines
                .AsNoTracking()
                .Where(l => l.PickStatus != PickStatus.Picked)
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

            // An exception line that matches no open lines adds a NotFound error and is skipped,
            // and the remaining exception lines are still processed.
            if (lines.Length == 0)
            {
                errors.Add(Error.NotFound(
                    "General.NotFound",
                    "No lines not found for pick ticket"));
                continue;
            }

            foreach (var line in lines)
            {
                // Example: a ticket with line A NotPicked and line B in another unpicked status
                // sends A to a split pick and B to the location update.
                if (line.PickStatus == PickStatus.NotPicked)
                {
                    overridenIds[line.PickTicketId] = line.LineId;
                }
                else
                {
                    toOverrideLocationLineIds.Add(line.LineId);
                }
            }
        }

        // Issues a single UPDATE without loading or tracking entities. When locationId is null,
        // PickLocationId is set to null on these lines.
        if (toOverrideLocationLineIds.Count > 0)
        {
            await _db.PickTicketLines
                .Where(od => toOverrideLocationLineIds.Contains(od.Id))
                .ExecuteUpdateAsync(calls =>
                    calls.SetProperty(l => l.PickLocationId, locationId))
                .ConfigureAwait(false);
        }

        if (overridenIds.Count != 0)
        {
            foreach (var item in overridenIds)
            {
                // LocationId becomes 0 when locationId is null, while SplitPickLocationId keeps
                // the null. Each call is awaited before the next ticket starts.
                var result = await CompleteSplitPickAsync(new CompletePick
                {
                    PickTicketId = item.Key,
                    LineId = item.Value,
                    LocationId = locationId.GetValueOrDefault(),
                    SplitPickLocationId = locationId,
                    UserId = userId,
                    DeviceId = deviceId
                });
                // A failing ticket does not stop the loop; its errors are added to those from the
                // lookups.
                if (result.IsError)
                {
                    errors.AddRange(result.Errors);
                }
            }
        }

        // The return value is the requested location, or 0 for null, whatever the number of lines
        // updated or split picks completed.
        return locationId.GetValueOrDefault();
    }
}
