/*
 * Runs the packing workflow over consolidations and shipping packages. Public interface members
 * either forward to differently named methods in other parts of this partial class or work
 * directly on the EF Core context `_db`. Packing a quantity adds a Pack to the consolidation line
 * and a ShippingPackageItem to the package. It then recomputes the line's pack status and the
 * package's net weight and publishes fulfillment and consolidation state events. Removing or
 * deleting packages reverses those rows and re-derives the status the same way. Most package
 * operations finish by returning the consolidation's fresh package list from the pack-one service.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.Abst.Events.ShippingPackages;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers;
using CYNOTIA.Mgr.Services.Packing.Models;
using CYNOTIA.Mgr.Services.PackOne;
using CYNOTIA.Mgr.Services.PackOne.Models;
using CYNOTIA.Mgr.Services.ShippingPackages.Models;

namespace CYNOTIA.Mgr.Services.Packing;

/// <summary>
/// The interface members that no shipped piece holds under any name, the helpers the pieces call,
/// and the joins from the interface names to the pieces' names.
/// </summary>
public partial class PackingService : IPackingService
{
    /// <summary>
    /// The argument order differs from the target: data comes first, then deviceId, then userId.
    /// Keep the positions in step if either signature changes.
    /// </summary>
    public Task<ErrorOr<PackingItemsResponse>> GetPackingConsolidationsAsync(int userId, int deviceId, string data, Guid? scopeBatchId = null)
        => GetPackingItemsAsync(data, deviceId, userId, scopeBatchId);

    public Task<ErrorOr<PackingConsolidationLinesResponse>> GetPackingConsolidationLinesAsync(GetPackingConsolidationLinesRequest data)
        => GetFulfillableLinesByConsolidationCartPairAsync(data);

    /// <summary>
    /// Merging for packing and listing lines for merge are the same operation here; the request is
    /// passed through unchanged.
    /// </summary>
    public Task<ErrorOr<PackingConsolidationLinesResponse>> ConsolidateForPackingAsync(ConsolidateForPackingRequest data)
        => GetPackingConsolidationLinesForMergeAsync(data);

    /// <summary>
    /// The caller's consolidation id and device id swap places in the target's parameter list.
    /// </summary>
    public Task<ErrorOr<ShippingPackage>> GetNewShippingPackageAsync(Guid consolidationId, int deviceId, string? lpn = null)
        => GetOrCreateSharedPackageAsync(deviceId, consolidationId, lpn);

    /// <summary>
    /// The call is made with CancellationToken.None, so an auto-pack started through this interface
    /// member can't be cancelled by the caller.
    /// </summary>
    public Task<ErrorOr<Success>> AutoPackAllAsync(List<Guid> consolidationIds, Device device, int userId)
        => AutoPackConsolidationsAsync(userId, device, consolidationIds, CancellationToken.None);

    /// <summary>
    /// The pick ticket ids and consolidation ids trade positions relative to this method's
    /// parameters.
    /// </summary>
    private Task<ErrorOr<bool>> TryConvertBatchToPackOneConsolidationsAsync(Guid batchId, bool packOneEnabled, string updatedBy, List<Guid> consolidationIds, List<Guid> pickTicketIds)
        => CreatePackOneEligibleConsolidationsAsync(batchId, packOneEnabled, pickTicketIds, consolidationIds, updatedBy);

    /// <summary>
    /// Goes through the public GetNewShippingPackageAsync rather than straight to
    /// GetOrCreateSharedPackageAsync, so both names end in the same shared-package logic.
    /// </summary>
    private Task<ErrorOr<ShippingPackage>> ProcessCreateShippingPackageAsync(Guid consolidationId, int deviceId, string? lpn)
        => GetNewShippingPackageAsync(consolidationId, deviceId, lpn);

    /// <summary>
    /// The third argument of the pack-one builder is always null from this path.
    /// </summary>
    private static IEnumerable<PackOneOrder> BuildPackOneOrdersFromConsolidation(FulfillableConsolidation consolidation, string? shipMethod, int printJobCount)
        => PackOneService.BuildPackOneOrders(consolidation, shipMethod, null, printJobCount);

    /// <summary>
    /// A missing user and a user with no user group are reported as different errors: NotFound for
    /// the first, Conflict for the second. Callers such as CloseAndPrintAsync stop on either.
    /// </summary>
    public async Task<ErrorOr<UserGroupPackingSettings>> GetPackingSettingsAsync(int userId)
    {
        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
            return Error.NotFound("General.NotFound", "Could not find user.");
        if (user.UserGroup is null)
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        return user.UserGroup.PackingSettings;
    }

    public async Task<ErrorOr<PackingConsolidation>> GetPackingConsolidationInfoAsync(Guid consolidationId)
    {
        // AsSplitQuery issues one SQL query per included collection. Several collection includes
        // in a single query would multiply rows, for example lines times aliases. The entity is
        // read untracked because it only feeds the response.
        FulfillableConsolidation? consolidation = await _db.FulfillableConsolidations.AsNoTracking()
            .Include(c => c.Order)
            .Include(c => c.PickTickets).ThenInclude(pt => pt.CartCompartment)
            .Include(c => c.Lines).ThenInclude(l => l.ItemMaster).ThenInclude(im => im.ItemAliases)
            .Include(c => c.Lines).ThenInclude(l => l.CurrentCart)
            .Include(c => c.Lines).ThenInclude(l => l.Device).ThenInclude(d => d!.PrintStation)
            .AsSplitQuery()
            .FirstOrDefaultAsync(c => c.Id == consolidationId).ConfigureAwait(false);
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Could not find consolidation.");

        // The ship method is fetched by a second query only when the loaded order is a
        // FulfillableOrder; otherwise it stays null and becomes an empty string in the response.
        string? shipMethod = consolidation.Order is FulfillableOrder
            ? await _db.Orders.OfType<FulfillableOrder>().Where(o => o.Id == consolidation.OrderId)
                .Select(o => o.ShipmentDetails != null ? o.ShipmentDetails.ShipMethod : null)
                .FirstOrDefaultAsync().ConfigureAwait(false)
            : null;
        // Single is valid because BuildPackingConsolidations yields exactly one element for a
        // consolidation.
        return BuildPackingConsolidations(consolidation, shipMethod, 0).Single();
    }

    /// <summary>One row per consolidation: carts, compartments, items and the device packing it.</summary>
    private static IEnumerable<PackingConsolidation> BuildPackingConsolidations(FulfillableConsolidation consolidation, string? shipMethod, int deviceId)
    {
        // Only FulfillableConsolidationLine entries are used. Cart, device, cube, weight and SKU
        // figures all come from this list.
        var lines = consolidation.Lines.OfType<FulfillableConsolidationLine>().ToList();
        // The cart taken is the first line in list order that has one, so CartId and CartLabel
        // depend on line order. CartLabels, by contrast, collects every distinct cart.
        var firstCart = lines.FirstOrDefault(l => l.CurrentCart != null)?.CurrentCart;
        // The headline compartment comes from the ticket with the lowest TicketNumber.
        var firstTicket = consolidation.PickTickets.OrderBy(pt => pt.TicketNumber).FirstOrDefault();
        // The active device is the first line holding a pack lock with a device set. When several
        // devices hold locks, only the first one found is reported.
        var activeDevice = lines.FirstOrDefault(l => l.PackActive && l.Device != null)?.Device;
        // PickStatus is the smallest status value among the tickets, or 0 when there are none,
        // because Min on an empty sequence throws. TotalCube multiplies quantity by item cube per
        // line: lines of 3 × 0.5 and 1 × 2 give 3.5. IsSingleSku is false when there are no lines,
        // since the distinct count is then 0.
        yield return new PackingConsolidation
        {
            ConsolidationId = consolidation.Id,
            OrderId = consolidation.OrderId,
            OrderNumber = consolidation.Order?.OrderNumber ?? string.Empty,
            ConsolidationNumber = consolidation.PickTicketConsolidationNumber,
            ConsolidationBarcode = consolidation.PickTicketConsolidationNumber,
            ConsolidationNotes = consolidation.Notes ?? string.Empty,
            CartId = firstCart?.Id,
            CartLabel = firstCart?.Label ?? string.Empty,
            CartLabels = lines.Where(l => l.CurrentCart != null).Select(l => l.CurrentCart.Label).Distinct().ToList(),
            PickTicketNumbers = consolidation.PickTickets.Select(pt => pt.PickTicketNumber).ToList(),
            PickTicketCarts = consolidation.PickTickets.Select(pt => new PackingConsolidationPickTicketCart
            {
                PickTicketNumber = pt.PickTicketNumber,
                CartId = lines.FirstOrDefault(l => l.PickTicketLine?.PickTicketId == pt.Id && l.CurrentCart != null)?.CurrentCartId,
                CartLabel = lines.FirstOrDefault(l => l.PickTicketLine?.PickTicketId == pt.Id && l.CurrentCart != null)?.CurrentCart.Label ?? string.Empty,
                CartCompartmentId = pt.CartCompartmentId,
                CartCompartment = pt.CartCompartment?.CompartmentName ?? string.Empty,
                PickStatus = (int)pt.Status,
            }).ToList(),
            CartCompartmentId = firstTicket?.CartCompartmentId,
            CartCompartment = firstTicket?.CartCompartment?.CompartmentName ?? string.Empty,
            ConsolidationStatus = (int)consolidation.Status,
            PickStatus = firstTicket is null ? 0 : (int)consolidation.PickTickets.Min(pt => pt.Status),
            ShippingMethod = shipMethod ?? string.Empty,
            TotalCube = lines.Sum(l => l.Quantity * l.ItemMaster.ItemCube),
            TotalWeight = lines.Sum(l => l.Quantity * l.ItemMaster.ItemWeight),
            IsSingleSku = lines.Select(l => l.ItemMasterId).Distinct().Count() == 1,
            ItemsAndAliases = lines.GroupBy(l => l.ItemMasterId).Select(g => new PackingConsolidationItemNumberItemAlias
            {
                ConsolidationNumber = consolidation.PickTicketConsolidationNumber,
                ItemNumber = g.First().ItemMaster.ItemNumber,
                ItemAliases = g.First().ItemMaster.ItemAliases.Select(a => a.Value).ToList(),
            }).ToHashSet(),
            ActiveDeviceId = activeDevice?.Id,
            ActiveDeviceName = activeDevice?.Name ?? string.Empty,
            ActivePrintStationId = activeDevice?.PrintStation?.Id,
            ActivePrintStationName = activeDevice?.PrintStation?.Name ?? string.Empty,
            Lines = [],
        };
    }

    /// <summary>One row per standalone pick ticket.</summary>
    private static IEnumerable<PackingPickTicket> BuildPackingPickTickets(PickTicket pt, int deviceId)
    {
        // As in the consolidation builder, the cart comes from the first line that has one. Here
        // the device comes from a pick lock (PickActive), not a pack lock.
        var firstCart = pt.PickTicketLines.FirstOrDefault(l => l.CurrentCart != null)?.CurrentCart;
        var activeDevice = pt.PickTicketLines.FirstOrDefault(l => l.PickActive && l.Device != null)?.Device;
        // PickTicketStatus and PickStatus carry the same value, and ShippingMethod is always empty
        // for a standalone ticket. Items are grouped by item master, so one alias entry is
        // produced per distinct item.
        yield return new PackingPickTicket
        {
            PickTicketId = pt.Id,
            OrderId = pt.OrderId,
            OrderNumber = pt.Order?.OrderNumber ?? string.Empty,
            PickTicketNumber = pt.PickTicketNumber,
            PickTicketBarcode = pt.PickTicketNumber,
            PickTicketNotes = pt.Notes ?? string.Empty,
            CartId = firstCart?.Id,
            CartLabel = firstCart?.Label ?? string.Empty,
            CartLabels = pt.PickTicketLines.Where(l => l.CurrentCart != null).Select(l => l.CurrentCart!.Label).Distinct().ToList(),
            CartCompartmentId = pt.CartCompartmentId,
            CartCompartment = pt.CartCompartment?.CompartmentName ?? string.Empty,
            PickTicketStatus = (int)pt.Status,
            PickStatus = (int)pt.Status,
            ShippingMethod = string.Empty,
            TotalCube = pt.PickTicketLines.Sum(l => l.Quantity * l.ItemMaster.ItemCube),
            TotalWeight = pt.PickTicketLines.Sum(l => l.Quantity * l.ItemMaster.ItemWeight),
            IsSingleSku = pt.PickTicketLines.Select(l => l.ItemMasterId).Distinct().Count() == 1,
            ItemsAndAliases = pt.PickTicketLines.GroupBy(l => l.ItemMasterId).Select(g => new PackingPickTicketItemNumberItemAlias
            {
                PickTicketNumber = pt.PickTicketNumber,
                ItemNumber = g.First().ItemMaster.ItemNumber,
                ItemAliases = g.First().ItemMaster.ItemAliases.Select(a => a.Value).ToList(),
            }).ToHashSet(),
            ActiveDeviceId = activeDevice?.Id,
            ActiveDeviceName = activeDevice?.Name ?? string.Empty,
            ActivePrintStationId = activeDevice?.PrintStation?.Id,
            ActivePrintStationName = activeDevice?.PrintStation?.Name ?? string.Empty,
        };
    }

    /// <summary>The consolidation named by the request, or the one its pick tickets belong to.</summary>
    private async Task<ErrorOr<Guid>> ResolveConsolidationIdAsync(GetPackingConsolidationLinesRequest data)
    {
        // An explicit consolidation id wins; the pick tickets are not consulted at all in that
        // case.
        if (data.ConsolidationId is Guid id)
            return id;
        // A null or empty ticket list fails validation before any query runs.
        if (data.PickTicketIds is not { Count: > 0 } pickTicketIds)
            return Error.Validation("General.Validation", "A consolidation or pick tickets must be supplied.");

        // Tickets without a consolidation are filtered out. Distinct collapses tickets that share
        // one, so two tickets of the same consolidation yield a single id.
        List<Guid> ids = await _db.PickTickets.AsNoTracking()
            .Where(pt => pickTicketIds.Contains(pt.Id) && pt.PickTicketConsolidationId != null)
            .Select(pt => pt.PickTicketConsolidationId!.Value)
            .Distinct().ToListAsync().ConfigureAwait(false);
        // Zero ids means none of the tickets belongs to a consolidation. Two or more means the
        // tickets span consolidations and no single target can be chosen.
        return ids.Count switch
        {
            0 => Error.NotFound("General.NotFound", "Could not find consolidation."),
            1 => ids[0],
            _ => Error.Validation("General.Validation", "The pick tickets belong to more than one consolidation."),
        };
    }

    /// <summary>
    /// An id that matches no consolidation also yields Success here, because AnyAsync finds nothing
    /// to flag as on hold.
    /// </summary>
    private async Task<ErrorOr<Success>> ConsolidationNotOnHoldCheckAsync(Guid consolidationId)
    {
        bool onHold = await _db.FulfillableConsolidations.AsNoTracking()
            .AnyAsync(c => c.Id == consolidationId && c.Status == PickTicketConsolidationStatus.OnHold).ConfigureAwait(false);
        return onHold
            ? Error.Conflict("Packing.ConsolidationOnHold", "This consolidation is on hold and can't be packed.")
            : Result.Success;
    }

    /// <summary>Clears the pick lock this device holds on pick ticket lines.</summary>
    private async Task ReleaseDevicePickActiveAsync(int deviceId)
        => await _db.PickTicketLines
            .Where(l => l.DeviceId == deviceId && l.PickActive)
            .ExecuteUpdateAsync(x => x.SetProperty(l => l.PickActive, false))
            .ConfigureAwait(false);

    /// <summary>Clears the pack lock this device holds on the consolidation's lines.</summary>
    private async Task ReleaseDevicePackActiveAsync(Guid consolidationId, int deviceId)
        => await _db.FulfillableConsolidationLines
            .Where(l => l.ConsolidationId == consolidationId && l.DeviceId == deviceId && l.PackActive)
            .ExecuteUpdateAsync(x => x.SetProperty(l => l.PackActive, false))
            .ConfigureAwait(false);

    /// <summary>
    /// The trigger is called synchronously with the device and the consolidation id, and a
    /// completed task is returned. Any asynchronous work belongs to the trigger itself.
    /// </summary>
    private Task TriggerPrintAtStationForConsolidationAsync(Guid consolidationId, int deviceId, Action<int, Guid> printToStationTrigger)
    {
        printToStationTrigger(deviceId, consolidationId);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Any error from the pack-one service is turned into an empty list, so callers can't tell a
    /// failure from a consolidation with no packages.
    /// </summary>
    private async Task<List<PackingShippingPackage>> GetAllShippingPackagesForConsolidationInternalAsync(Guid consolidationId)
    {
        var packages = await _packOneService.GetShippingPackagesAsync(consolidationId).ConfigureAwait(false);
        return packages.IsError ? [] : packages.Value;
    }

    /// <summary>The open fulfillment the next package goes to (EnsureOpenFulfillmentAsync in PackingService.PackingBatch.cs).</summary>
    private Task<ErrorOr<Guid>> ResolveFulfillmentForNewPackageAsync(Guid consolidationId, bool singlePackagePerFulfillment)
        => EnsureOpenFulfillmentAsync(consolidationId, singlePackagePerFulfillment);

    /// <summary>The given LPN, or the fulfillment number with the package number ("OF-1-2").</summary>
    private static Task<string> ResolvePackageLabelAsync(string? fulfillmentNumber, int packageNumber, string? lpn)
        => Task.FromResult(string.IsNullOrWhiteSpace(lpn) ? $"{fulfillmentNumber}-{packageNumber}" : lpn.Trim());

    /// <summary>Net weight is the item weight times the packed quantity of every item in the package.</summary>
    private async Task RecalculateShippingPackageNetWeightAsync(ShippingPackage package)
    {
        package.NetWeight = await _db.ShippingPackageItems.AsNoTracking()
            .Where(i => i.ShippingPackageId == package.Id)
            .SumAsync(i => i.Quantity * i.FulfillableConsolidationLine.ItemMaster.ItemWeight)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The result is true when no line has packed plus shorted below its quantity. A line of 10
    /// with packs of 6 and a short of 4 counts as done; 6 and 3 does not. A consolidation with no
    /// lines reports true.
    /// </summary>
    private async Task<bool> IsPackedCompleteAsync(Guid consolidationId)
        => !await _db.FulfillableConsolidationLines.AsNoTracking()
            .AnyAsync(l => l.ConsolidationId == consolidationId
                           && l.Packs.Sum(p => p.Quantity) + (l.Short != null ? l.Short.ShortedQuantity : 0) < l.Quantity)
            .ConfigureAwait(false);

    /// <summary>
    /// Unlike the internal variant above, errors from the pack-one service are passed on. The
    /// completeness flag is computed by a separate query after the list is read.
    /// </summary>
    public async Task<ErrorOr<PackingShippingPackagesResponse>> GetAllShippingPackagesForConsolidationAsync(Guid consolidationId)
    {
        var packages = await _packOneService.GetShippingPackagesAsync(consolidationId).ConfigureAwait(false);
        if (packages.IsError)
            return packages.Errors;
        return new PackingShippingPackagesResponse
        {
            IsPackedComplete = await IsPackedCompleteAsync(consolidationId).ConfigureAwait(false),
            ShippingPackages = packages.Value,
        };
    }

    /// <summary>
    /// This is the common tail of most package operations: the refreshed package list, or the
    /// service's errors.
    /// </summary>
    private async Task<ErrorOr<List<PackingShippingPackage>>> PackagesOfConsolidationAsync(Guid consolidationId)
        => await _packOneService.GetShippingPackagesAsync(consolidationId).ConfigureAwait(false);

    /// <summary>
    /// The package is tracked so callers can edit it and save. OrderFulfillment is included because
    /// callers read FulfillableConsolidationId and OrderId from it.
    /// </summary>
    private async Task<ShippingPackage?> FindPackageAsync(Guid shippingPackageId)
        => await _db.ShippingPackages.Include(sp => sp.OrderFulfillment)
            .FirstOrDefaultAsync(sp => sp.Id == shippingPackageId).ConfigureAwait(false);

    /// <summary>
    /// All checks run in one projection query before anything is created. Completed or cancelled
    /// consolidations are refused, as is a consolidation whose lines hold a pack lock from another
    /// device. A lock held by this device does not block.
    /// </summary>
    public async Task<ErrorOr<List<PackingShippingPackage>>> CreateShippingPackageAsync(Guid consolidationId, int deviceId, string? lpn = null)
    {
        var consolidation = await _db.FulfillableConsolidations.AsNoTracking()
            .Where(c => c.Id == consolidationId)
            .Select(c => new
            {
                c.Status,
                HeldElsewhere = c.Lines.OfType<FulfillableConsolidationLine>()
                    .Any(l => l.PackActive && l.DeviceId != null && l.DeviceId != deviceId),
            })
            .FirstOrDefaultAsync().ConfigureAwait(false);
        if (consolidation is null)
            return Error.NotFound("General.NotFound", "Could not find consolidation.");
        if (consolidation.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
            return Error.Conflict("General.Conflict", "Consolidation is not open.");
        if (consolidation.HeldElsewhere)
            return Error.Conflict("General.Conflict", "Consolidation is already being packed on another device.");

        // Creation may return an existing shared package rather than a new one. Either way the
        // response is the whole package list, not the single package.
        var created = await ProcessCreateShippingPackageAsync(consolidationId, deviceId, lpn).ConfigureAwait(false);
        if (created.IsError)
            return created.Errors;
        return await PackagesOfConsolidationAsync(consolidationId).ConfigureAwait(false);
    }

    /// <summary>A template sets the package's size and tare weight; null detaches the template.</summary>
    public async Task<ErrorOr<List<PackingShippingPackage>>> AssignTemplateToShippingPackageAsync(Guid shippingPackageId, Guid? shippingPackageTemplateId)
    {
        // Tracked load, so the dimension changes below are written by SaveChangesAsync.
        ShippingPackage? package = await FindPackageAsync(shippingPackageId).ConfigureAwait(false);
        if (package is null)
            return ShippingPackageErrors.NotFound;

        // Only a real template copies length, width, height and tare weight. Detaching with null
        // leaves the current dimensions and tare as they are.
        if (shippingPackageTemplateId is Guid templateId)
        {
            ShippingPackageTemplate? template = await _db.ShippingPackageTemplates.AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == templateId).ConfigureAwait(false);
            if (template is null)
                return Error.NotFound("General.NotFound", "Could not find shipping package template.");
            package.Length = template.Length;
            package.Width = template.Width;
            package.Height = template.Height;
            package.TareWeight = template.PackageWeight;
        }

        package.ShippingPackageTemplateId = shippingPackageTemplateId;
        // The package list is read only after saving, so it reflects the new template and sizes.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return await PackagesOfConsolidationAsync(package.OrderFulfillment.FulfillableConsolidationId).ConfigureAwait(false);
    }

    /// <summary>
    /// The field-name list limits the patch to the three dimensions, leaving weight and other
    /// fields untouched.
    /// </summary>
    public async Task<ErrorOr<List<PackingShippingPackage>>> UpdateCustomShippingPackageDimsAsync(Guid shippingPackageId, decimal length, decimal width, decimal height)
    {
        var patched = await _shippingPackageUpdateService.PatchAsync(shippingPackageId,
            new PatchShippingPackage { Length = length, Width = width, Height = height },
            [nameof(PatchShippingPackage.Length), nameof(PatchShippingPackage.Width), nameof(PatchShippingPackage.Height)]).ConfigureAwait(false);
        if (patched.IsError)
            return patched.Errors;
        // The consolidation is looked up only after the patch reports success, so the package is
        // expected to exist at this point.
        Guid consolidationId = await _db.ShippingPackages.AsNoTracking().Where(sp => sp.Id == shippingPackageId)
            .Select(sp => sp.OrderFulfillment.FulfillableConsolidationId).FirstAsync().ConfigureAwait(false);
        return await PackagesOfConsolidationAsync(consolidationId).ConfigureAwait(false);
    }

    /// <summary>
    /// Only Weight is named in the patch list, so no other package field is changed.
    /// </summary>
    public Task<ErrorOr<Success>> UpdateShippingPackageWeightAsync(Guid shippingPackageId, decimal weight)
        => _shippingPackageUpdateService.PatchAsync(shippingPackageId, new PatchShippingPackage { Weight = weight }, [nameof(PatchShippingPackage.Weight)]);

    /// <summary>
    /// Reopening sets only the status and timestamp. IsActive, which closing cleared, is not
    /// restored here.
    /// </summary>
    public async Task<ErrorOr<Success>> OpenShippingPackageAsync(Guid shippingPackageId)
    {
        ShippingPackage? package = await FindPackageAsync(shippingPackageId).ConfigureAwait(false);
        if (package is null)
            return ShippingPackageErrors.NotFound;
        package.Status = ShippingPackageStatus.Open;
        package.UpdatedDateTime = DateTime.UtcNow;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Closing also clears IsActive, so a closed package can't remain the consolidation's active
    /// one.
    /// </summary>
    public async Task<ErrorOr<Success>> CloseShippingPackageAsync(Guid shippingPackageId, string updatedBy)
    {
        ShippingPackage? package = await FindPackageAsync(shippingPackageId).ConfigureAwait(false);
        if (package is null)
            return ShippingPackageErrors.NotFound;
        package.Status = ShippingPackageStatus.Closed;
        package.IsActive = false;
        package.UpdatedBy = updatedBy;
        package.UpdatedDateTime = DateTime.UtcNow;
        // The completion event is published after the save, so handlers run against the stored
        // closed state.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await _publisher.Publish(new ShippingPackageCompletedEvent(package.Id)).ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>Closes the package and, when the user group prints on box close, hands it to the print trigger.</summary>
    public async Task<ErrorOr<PackingShippingPackagesResponse>> CloseShippingPackageAsync(int deviceId, int userId, Guid shippingPackageId, Action<int, Guid> printToStationTrigger)
    {
        // CloseAndPrintAsync returns the package's consolidation id, which is used to build the
        // full response.
        var closed = await CloseAndPrintAsync(deviceId, userId, shippingPackageId, printToStationTrigger).ConfigureAwait(false);
        if (closed.IsError)
            return closed.Errors;
        return await GetAllShippingPackagesForConsolidationAsync(closed.Value).ConfigureAwait(false);
    }

    /// <summary>
    /// Only open packages are closed, in PackageNumber order.
    /// </summary>
    public async Task<ErrorOr<PackingShippingPackagesResponse>> CloseAllShippingPackagesAsync(int deviceId, int userId, Guid consolidationId, Action<int, Guid> printToStationTrigger)
    {
        List<Guid> open = await _db.ShippingPackages.AsNoTracking()
            .Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId && sp.Status == ShippingPackageStatus.Open)
            .OrderBy(sp => sp.PackageNumber).Select(sp => sp.Id)
            .ToListAsync().ConfigureAwait(false);
        // The loop stops at the first failure. Packages closed before it stay closed, because each
        // close saves on its own.
        foreach (Guid id in open)
        {
            var closed = await CloseAndPrintAsync(deviceId, userId, id, printToStationTrigger).ConfigureAwait(false);
            if (closed.IsError)
                return closed.Errors;
        }

        return await GetAllShippingPackagesForConsolidationAsync(consolidationId).ConfigureAwait(false);
    }

    /// <summary>Returns the consolidation of the closed package.</summary>
    private async Task<ErrorOr<Guid>> CloseAndPrintAsync(int deviceId, int userId, Guid shippingPackageId, Action<int, Guid>? printToStationTrigger)
    {
        // Settings are read first, so a user without a user group fails before any package is
        // closed.
        var settings = await GetPackingSettingsAsync(userId).ConfigureAwait(false);
        if (settings.IsError)
            return settings.Errors;
        User user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        // The user's name is recorded as UpdatedBy, or an empty string when the name is null.
        var closed = await CloseShippingPackageAsync(shippingPackageId, user.UserName ?? string.Empty).ConfigureAwait(false);
        if (closed.IsError)
            return closed.Errors;

        // Printing happens only when auto-print is on and set to fire on box close. The trigger
        // receives the device and the shipping package id, and a null trigger is skipped.
        if (settings.Value.EnableAutoPrint && settings.Value.AutoPrintTrigger == PackingAutoPrintTrigger.BoxClose)
            printToStationTrigger?.Invoke(deviceId, shippingPackageId);

        // The consolidation id is read back from the database for the caller to build its
        // response.
        return await _db.ShippingPackages.AsNoTracking().Where(sp => sp.Id == shippingPackageId)
            .Select(sp => sp.OrderFulfillment.FulfillableConsolidationId).FirstAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Packs each requested quantity into the open package; a line of another consolidation, or more
    /// than is left to pack on a line (picked less packed and shorted), is refused before anything is saved.
    /// </summary>
    public async Task<ErrorOr<List<PackingShippingPackage>>> PackConsolidationLinesAsync(int deviceId, int userId, Guid shippingPackageId, List<PackConsolidationLineRequest> lines)
    {
        // Closed packages refuse new items; open packages, whether active or not, accept them.
        ShippingPackage? package = await FindPackageAsync(shippingPackageId).ConfigureAwait(false);
        if (package is null)
            return ShippingPackageErrors.NotFound;
        if (package.Status == ShippingPackageStatus.Closed)
            return Error.Conflict("General.Conflict", "Shipping package is closed.");
        Guid consolidationId = package.OrderFulfillment.FulfillableConsolidationId;
        // An on-hold consolidation can't be packed; the check runs before any line is loaded.
        var onHold = await ConsolidationNotOnHoldCheckAsync(consolidationId).ConfigureAwait(false);
        if (onHold.IsError)
            return onHold.Errors;

        // Lines are loaded with their packs and shorts and filtered to the package's
        // consolidation. A line id from another consolidation is therefore absent from the
        // dictionary and reported as not found.
        List<Guid> lineIds = lines.Select(l => l.ConsolidationLineId).Distinct().ToList();
        var consolidationLines = await _db.FulfillableConsolidationLines
            .Include(l => l.Packs).Include(l => l.Short)
            .Where(l => lineIds.Contains(l.Id) && l.ConsolidationId == consolidationId)
            .ToDictionaryAsync(l => l.Id).ConfigureAwait(false);
        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        // One timestamp is shared by every line changed in this call.
        DateTime now = DateTime.UtcNow;

        // Each request recomputes what is left from line.Packs, which already holds packs added
        // earlier in this loop. Two requests for the same line therefore share one remaining
        // quantity.
        foreach (PackConsolidationLineRequest request in lines)
        {
            if (!consolidationLines.TryGetValue(request.ConsolidationLineId, out var line))
                return Error.NotFound("General.NotFound", "Consolidation line not found.");
            int packed = line.Packs.Sum(p => p.Quantity);
            int shorted = line.Short?.ShortedQuantity ?? 0;
            // For example, a line of 10 with 3 packed and 2 shorted has 5 left: a request for 5
            // passes, while a request for 6 or for 0 fails validation.
            int remaining = line.Quantity - packed - shorted;
            if (request.QuantityToPack <= 0 || request.QuantityToPack > remaining)
                return Error.Validation("General.Validation", $"Line {line.LineNumber} has {remaining} left to pack and can't take {request.QuantityToPack}.");

            // The pack records the package label as its LPN and copies lot and serial ids from the
            // line. The package item, by contrast, takes lot and serial numbers from the request.
            line.Packs.Add(new Pack
            {
                Quantity = request.QuantityToPack,
                LpnNumber = package.Label ?? string.Empty,
                FulfillableConsolidationLineId = line.Id,
                ShippingPackageId = package.Id,
                UserId = userId,
                DeviceId = deviceId,
                LotId = line.LotId,
                SerialId = line.SerialId,
            });
            _db.ShippingPackageItems.Add(new ShippingPackageItem
            {
                ShippingPackageId = package.Id,
                FulfillableConsolidationLineId = line.Id,
                Quantity = request.QuantityToPack,
                LotNumber = request.LotNumber,
                SerialNumber = request.SerialNumber,
            });
            // The start time is set only on the first pack of a line. PackedBy is overwritten with
            // each packing user, and is null when the user isn't found.
            line.PackingStartedUtc ??= now;
            line.PackedBy = user?.UserName;
            // Status uses the packed total including this request, because the pack just added is
            // not counted in the earlier packed variable.
            SetPackStatus(line, packed + request.QuantityToPack, shorted, now);
        }

        // The first save writes the new items. The net weight query below reads the database
        // untracked and would not see unsaved rows.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await RecalculateShippingPackageNetWeightAsync(package).ConfigureAwait(false);
        // The second save stores the recalculated net weight on the tracked package.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The fulfillment event and the consolidation event are published only after both saves.
        await _publisher.Publish(new OrderFulfillmentStateChangedEvent(package.OrderFulfillmentId, package.OrderFulfillment.OrderId)).ConfigureAwait(false);
        await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(consolidationId, PickTicketConsolidationType.Fulfillable)).ConfigureAwait(false);
        return await PackagesOfConsolidationAsync(consolidationId).ConfigureAwait(false);
    }

    /// <summary>
    /// Packs what is left of every line of the package's consolidation; lot and serial come from
    /// the matching request line when one is given.
    /// </summary>
    public async Task<ErrorOr<List<PackingShippingPackage>>> PackAllConsolidationLinesAsync(int deviceId, int userId, Guid shippingPackageId, List<PackConsolidationLineRequest> lines)
    {
        // What is left on each line is computed in the database as quantity less packed less
        // shorted. Only lines with something left are kept, across the whole consolidation of the
        // package.
        var remaining = await _db.ShippingPackages.AsNoTracking()
            .Where(sp => sp.Id == shippingPackageId)
            .SelectMany(sp => sp.OrderFulfillment.FulfillableConsolidation.Lines.OfType<FulfillableConsolidationLine>())
            .Select(l => new { l.Id, Left = l.Quantity - l.Packs.Sum(p => p.Quantity) - (l.Short != null ? l.Short.ShortedQuantity : 0) })
            .Where(l => l.Left > 0)
            .ToListAsync().ConfigureAwait(false);

        // Each remaining line becomes a request for its full balance, so the quantity check in
        // PackConsolidationLinesAsync always passes for it. Request entries for lines with nothing
        // left are ignored.
        List<PackConsolidationLineRequest> requests = remaining.Select(l =>
        {
            var given = lines.FirstOrDefault(r => r.ConsolidationLineId == l.Id);
            return new PackConsolidationLineRequest
            {
                ConsolidationLineId = l.Id,
                QuantityToPack = l.Left,
                LotNumber = given?.LotNumber ?? string.Empty,
                SerialNumber = given?.SerialNumber ?? string.Empty,
            };
        }).ToList();
        // Reusing PackConsolidationLinesAsync keeps the closed-package and on-hold checks and the
        // event publishing. With no lines left, it still saves and publishes with an empty request
        // list.
        return await PackConsolidationLinesAsync(deviceId, userId, shippingPackageId, requests).ConfigureAwait(false);
    }

    /// <summary>Removes the item and its pack from an open package and puts the line back in step.</summary>
    public async Task<ErrorOr<List<PackingShippingPackage>>> RemoveItemFromShippingPackageAsync(int deviceId, Guid shippingPackageItemId)
    {
        // The line's packs and short are loaded so the status can be recomputed in memory after
        // the removal.
        ShippingPackageItem? item = await _db.ShippingPackageItems
            .Include(i => i.ShippingPackage).ThenInclude(sp => sp.OrderFulfillment)
            .Include(i => i.FulfillableConsolidationLine).ThenInclude(l => l.Packs)
            .Include(i => i.FulfillableConsolidationLine).ThenInclude(l => l.Short)
            .FirstOrDefaultAsync(i => i.Id == shippingPackageItemId).ConfigureAwait(false);
        if (item is null)
            return Error.NotFound("General.NotFound", "Shipping package item not found.");
        // Items can be taken only from a package that isn't closed.
        if (item.ShippingPackage.Status == ShippingPackageStatus.Closed)
            return Error.Conflict("General.Conflict", "Shipping package is closed.");

        var line = item.FulfillableConsolidationLine;
        // Packs are reduced by the item's quantity within this package only; packs of the same
        // line in other packages are untouched.
        RemovePacks(line, item.ShippingPackageId, item.Quantity);
        _db.ShippingPackageItems.Remove(item);
        // Status is recomputed from the packs left on the line, for example 7 packed minus 3
        // removed gives 4 on a line of 10: PartiallyPacked.
        SetPackStatus(line, line.Packs.Sum(p => p.Quantity), line.Short?.ShortedQuantity ?? 0, DateTime.UtcNow);
        // The item removal is saved before the net weight is recomputed from the database, then
        // saved again, as in packing.
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await RecalculateShippingPackageNetWeightAsync(item.ShippingPackage).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return await PackagesOfConsolidationAsync(item.ShippingPackage.OrderFulfillment.FulfillableConsolidationId).ConfigureAwait(false);
    }

    /// <summary>Takes quantity off the line's packs in the package, removing packs that reach zero.</summary>
    private void RemovePacks(FulfillableConsolidationLine line, Guid shippingPackageId, int quantity)
    {
        // The pack list is copied with ToList because packs may be removed from line.Packs while
        // iterating.
        foreach (Pack pack in line.Packs.Where(p => p.ShippingPackageId == shippingPackageId).ToList())
        {
            if (quantity <= 0)
                break;
            // For example, removing 5 from packs of 3 and 4 empties and deletes the first pack,
            // then takes 2 from the second, leaving a pack of 2.
            int taken = Math.Min(quantity, pack.Quantity);
            pack.Quantity -= taken;
            quantity -= taken;
            if (pack.Quantity == 0)
            {
                // An emptied pack is removed both from the navigation collection and from the
                // context, so it is deleted rather than left with zero quantity.
                line.Packs.Remove(pack);
                _db.Packs.Remove(pack);
            }
        }
    }

    /// <summary>
    /// A line counts as complete when packed plus shorted reaches its quantity: 8 packed and 2
    /// shorted on 10 gives PackedWithShortPacks, while 10 packed gives Packed. Otherwise 4 and 0
    /// gives PartiallyPacked and 0 and 0 gives NotPacked, and the completion time is cleared.
    /// </summary>
    private static void SetPackStatus(FulfillableConsolidationLine line, int packed, int shorted, DateTime now)
    {
        if (packed + shorted >= line.Quantity)
        {
            line.PackStatus = shorted > 0 ? PackStatus.PackedWithShortPacks : PackStatus.Packed;
            line.PackingCompletedUtc = now;
        }
        else
        {
            line.PackStatus = packed + shorted > 0 ? PackStatus.PartiallyPacked : PackStatus.NotPacked;
            line.PackingCompletedUtc = null;
        }
    }

    /// <summary>Makes this the consolidation's one active package.</summary>
    public async Task<ErrorOr<PackingShippingPackagesResponse>> ActivateShippingPackageAsync(int deviceId, Guid shippingPackageId)
    {
        // Activation doesn't check the package status, so a closed package can be made active.
        ShippingPackage? package = await FindPackageAsync(shippingPackageId).ConfigureAwait(false);
        if (package is null)
            return ShippingPackageErrors.NotFound;
        Guid consolidationId = package.OrderFulfillment.FulfillableConsolidationId;
        // ExecuteUpdateAsync clears IsActive on the other packages directly in the database,
        // before and apart from SaveChangesAsync. The tracked package is excluded by id, so its
        // own flag is set through the change tracker.
        await _db.ShippingPackages
            .Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId && sp.Id != shippingPackageId)
            .ExecuteUpdateAsync(x => x.SetProperty(sp => sp.IsActive, false)).ConfigureAwait(false);
        package.IsActive = true;
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return await GetAllShippingPackagesForConsolidationAsync(consolidationId).ConfigureAwait(false);
    }

    /// <summary>
    /// The arguments are passed to the pack-one service in the same order and the result is
    /// returned unchanged.
    /// </summary>
    public Task<ErrorOr<PackingShippingPackagesResponse>> RecordPackingProblemPickAsync(int deviceId, int userId, Guid consolidationLineId, int pickedQty, int quantity, int reasonCodeId, string? notes)
        => _packOneService.RecordPackOneProblemPickAsync(deviceId, userId, consolidationLineId, pickedQty, quantity, reasonCodeId, notes);

    /// <summary>
    /// The request is mapped field by field into the pack-one shape, and the outcomes are mapped
    /// back one per entry. A batch-level error from the service returns no outcomes.
    /// </summary>
    public async Task<ErrorOr<PackingProblemPicksBatchResult>> RecordPackingProblemPicksAsync(int userId, int deviceId, RecordPackingProblemPicksData data)
    {
        var recorded = await _packOneService.RecordPackOneProblemPicksAsync(userId, deviceId, new RecordPackOneProblemPicksData
        {
            ConsolidationId = data.ConsolidationId,
            ReasonCodeId = data.ReasonCodeId,
            Notes = data.Notes,
            Entries = data.Entries.Select(e => new RecordPackOneProblemPickEntry
            {
                EntryId = e.EntryId, ConsolidationLineId = e.ConsolidationLineId, ExpectedQuantity = e.ExpectedQuantity, Quantity = e.Quantity,
            }).ToList(),
        }).ConfigureAwait(false);
        if (recorded.IsError)
            return recorded.Errors;
        return new PackingProblemPicksBatchResult
        {
            IsPackedComplete = recorded.Value.IsPackedComplete,
            Outcomes = recorded.Value.Outcomes.Select(o => new PackingProblemPickOutcome
            {
                EntryId = o.EntryId, ConsolidationLineId = o.ConsolidationLineId, Success = o.Success, Errors = o.Errors,
            }).ToList(),
        };
    }

    /// <summary>Puts each print job back to Ready through the print job service and lists the jobs.</summary>
    public async Task<ErrorOr<List<PackingPrintMessage>>> ReprintPackingPrintJobsAsync(int deviceId, IEnumerable<Guid> printJobIds, Action<PrintJobReprint> reprintTrigger)
    {
        // Duplicate ids are removed so each job is reprinted once.
        List<Guid> ids = printJobIds.Distinct().ToList();
        // The loop stops at the first job that fails to reprint. Earlier jobs have already been
        // reset.
        foreach (Guid id in ids)
        {
            var reprinted = await _printJobService.ReprintAsync(id, reprintTrigger).ConfigureAwait(false);
            if (reprinted.IsError)
                return reprinted.Errors;
        }

        // Ids that match no job simply don't appear in the returned list.
        var jobs = await _db.PrintJobs.AsNoTracking().Include(pj => pj.Document)
            .Where(pj => ids.Contains(pj.Id)).ToListAsync().ConfigureAwait(false);
        // CreatedDateTime uses the round-trip "O" format, so the string carries full precision and
        // kind.
        return jobs.Select(pj => new PackingPrintMessage
        {
            PrintJobId = pj.Id,
            ReferenceNumber = pj.Document.RefNumber ?? string.Empty,
            DocumentName = pj.Document.Name,
            PrintStatus = pj.Status.ToString(),
            CreatedDateTime = pj.CreatedDateTime.ToString("O"),
        }).ToList();
    }

    /// <summary>Deletes the package with its items and packs, and puts its lines back in step.</summary>
    public async Task<ErrorOr<PackingShippingPackagesResponse>> DeleteShippingPackageAsync(int deviceId, Guid shippingPackageId)
    {
        // Items, their lines, those lines' packs and shorts are all loaded, so statuses can be
        // recomputed in memory before deletion.
        ShippingPackage? package = await _db.ShippingPackages
            .Include(sp => sp.OrderFulfillment)
            .Include(sp => sp.ShippingPackageItems).ThenInclude(i => i.FulfillableConsolidationLine).ThenInclude(l => l.Packs)
            .Include(sp => sp.ShippingPackageItems).ThenInclude(i => i.FulfillableConsolidationLine).ThenInclude(l => l.Short)
            .FirstOrDefaultAsync(sp => sp.Id == shippingPackageId).ConfigureAwait(false);
        if (package is null)
            return ShippingPackageErrors.NotFound;

        DateTime now = DateTime.UtcNow;
        // Distinct visits a line once even when several items of the package point to it.
        foreach (var line in package.ShippingPackageItems.Select(i => i.FulfillableConsolidationLine).Distinct())
        {
            // Every pack of the line in this package is deleted whatever its quantity; packs in
            // other packages remain and set the new status.
            foreach (Pack pack in line.Packs.Where(p => p.ShippingPackageId == shippingPackageId).ToList())
            {
                line.Packs.Remove(pack);
                _db.Packs.Remove(pack);
            }
            SetPackStatus(line, line.Packs.Sum(p => p.Quantity), line.Short?.ShortedQuantity ?? 0, now);
        }
        // Items are removed before the package in the same save.
        _db.ShippingPackageItems.RemoveRange(package.ShippingPackageItems);
        _db.ShippingPackages.Remove(package);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        // The consolidation id comes from the OrderFulfillment loaded earlier, which stays
        // readable after the package is deleted.
        return await GetAllShippingPackagesForConsolidationAsync(package.OrderFulfillment.FulfillableConsolidationId).ConfigureAwait(false);
    }

    /// <summary>Clears the pack lock and device on the consolidation's lines.</summary>
    public async Task<ErrorOr<Success>> ReleaseConsolidationLinesAsync(Guid consolidationId)
    {
        // A missing consolidation is reported rather than updating nothing silently.
        if (!await _db.FulfillableConsolidations.AnyAsync(c => c.Id == consolidationId).ConfigureAwait(false))
            return Error.NotFound("General.NotFound", "Could not find consolidation.");
        // The update applies to every line of the consolidation, whatever device holds it, and
        // runs directly in the database without the change tracker.
        await _db.FulfillableConsolidationLines
            .Where(l => l.ConsolidationId == consolidationId)
            .ExecuteUpdateAsync(x => x.SetProperty(l => l.PackActive, false).SetProperty(l => l.DeviceId, (int?)null))
            .ConfigureAwait(false);
        return Result.Success;
    }
}
