/*
 * Auto-packs fulfillable consolidations. It drops requested consolidations that are on hold, then
 * handles each remaining one in turn. For each, it opens a new shipping package and packs every
 * line's unpacked remainder into it in one step. It then closes the package, optionally prints,
 * writes a verify-complete history record and publishes state-change events. The tracked
 * ManagerContext carries the changes made to loaded lines through several SaveChangesAsync calls.
 * Each consolidation is saved separately, so when one fails and returns an error, the
 * consolidations handled before it stay packed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.PackOne;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.ShippingPackages;
using CYNOTIA.Mgr.Services.Devices;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.ZZZLegacy;

namespace CYNOTIA.Mgr.Services.Packing;

public partial class PackingService : IPackingService
{
    private readonly ILogger _logger;
    private readonly IAppSettingsService _appSettingsService;
    private readonly IDeviceService _deviceService;
    private readonly IUserService _userService;
    private readonly ILegacyPrintingService _printingService;
    /// <summary>
    /// Tracked context shared by every query and save here; consolidation lines loaded without
    /// AsNoTracking are changed in place and persisted by the next SaveChangesAsync.
    /// </summary>
    private readonly ManagerContext _db;
    private readonly IMediator _publisher;
    private readonly IFulfillableConsolidationService _fulfillableConsolidationService;
    private readonly IFulfillableConsolidationCreateService _fulfillableConsolidationCreateService;
    private readonly IPackOneService _packOneService;
    private readonly IPrintJobService _printJobService;
    private readonly IShippingPackageUpdateService _shippingPackageUpdateService;

    public PackingService(
        IAppSettingsService appSettingsService,
        IDeviceService deviceService,
        ILegacyPrintingService printingService,
        IUserService userService,
        ManagerContext db,
        ILogger<PackingService> logger,
        IMediator publisher,
        IFulfillableConsolidationService fulfillableConsolidationService,
        IFulfillableConsolidationCreateService fulfillableConsolidationCreateService,
        IPackOneService packOneService,
        IPrintJobService printJobService,
        IShippingPackageUpdateService shippingPackageUpdateService)
    {
        this._logger = logger;
        this._appSettingsService = appSettingsService;
        this._deviceService = deviceService;
        this._userService = userService;
        this._printingService = printingService;
        this._db = db;
        this._publisher = publisher;
        this._fulfillableConsolidationService = fulfillableConsolidationService;
        this._fulfillableConsolidationCreateService = fulfillableConsolidationCreateService;
        this._packOneService = packOneService;
        this._printJobService = printJobService;
        this._shippingPackageUpdateService = shippingPackageUpdateService;
    }

    /// <summary>
    /// Returns Success once every remaining consolidation is packed, or the first error met,
    /// leaving consolidations processed before that error already saved.
    /// </summary>
    public async Task<ErrorOr<Success>> AutoPackConsolidationsAsync(
        int userId,
        Device device,
        List<Guid> consolidationIds,
        CancellationToken cancellationToken)
    {
        // Only ids are needed here, so the query runs without tracking.
        List<Guid> onHoldConsolidationIds = await this._db.FulfillableConsolidations
            .AsNoTracking()
            .Where(c => consolidationIds.Contains(c.Id) && c.Status == PickTicketConsolidationStatus.OnHold)
            .Select(c => c.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // With mixed input the on-hold ids are dropped silently and the rest are packed; for
        // example, with A on hold and B not, only B is packed.
        if (onHoldConsolidationIds.Count > 0)
        {
            consolidationIds = consolidationIds
                .Except(onHoldConsolidationIds)
                .ToList();

            // Conflict is returned only when every requested id is on hold; ids that match nothing
            // are not on hold, so they fall through to the NotFound check below.
            if (consolidationIds.Count == 0)
            {
                return Error.Conflict(
                    "Packing.ConsolidationOnHold",
                    "This consolidation is on hold and can't be packed.");
            }
        }

        AppSettings? appSettings = await this._appSettingsService.GetSettingsAsync().ConfigureAwait(false);
        if (appSettings is null)
        {
            return Error.Failure("General.Failure", "Could not get app settings.");
        }

        // The user may be null; PackedBy then becomes null and the package is closed with an empty
        // user name.
        User? userEntity = await this._userService.GetUserByIdAsync(userId).ConfigureAwait(false);

        // Split queries keep the line includes from multiplying rows into one wide cartesian
        // join.
        FulfillableConsolidation[] matchingConsolidations = await this._db.FulfillableConsolidations
            .AsSplitQuery()
            .Include(c => c.Order)
            .Include(c => c.Lines)
            .ThenInclude(l => l.ItemMaster)
            .Include(c => c.Lines)
            .ThenInclude(l => l.CurrentCart)
            .Include(c => c.Lines)
            .ThenInclude(l => l.PickTicketLine)
            .ThenInclude(ptl => ptl.OrderLine)
            .Include(c => c.Lines)
            .ThenInclude(l => l.Lot)
            .Include(c => c.Lines)
            .ThenInclude(l => l.Serial)
            .Where(c => consolidationIds.Contains(c.Id))
            .ToArrayAsync()
            .ConfigureAwait(false);

        // NotFound only when no id matched; unknown ids mixed with found ones are ignored.
        if (matchingConsolidations.Length == 0)
        {
            return Error.NotFound("General.NotFound", "Could not find any matching consolidations.");
        }

        List<Guid> consolidationConflictIds = [];

        foreach (FulfillableConsolidation consolidation in matchingConsolidations)
        {
            // Sums existing Pack quantities per line of this consolidation; for example, a line of
            // 10 with packs of 3 and 4 maps to 7, leaving a remainder of 3.
            Dictionary<Guid, int> packTotals = await this._db.Packs
                .AsNoTracking()
                .Where(p => p.FulfillableConsolidationLine!.ConsolidationId == consolidation.Id)
                .GroupBy(p => p.FulfillableConsolidationLineId)
                .Select(g => new { LineId = g.Key, Packed = g.Sum(p => p.Quantity) })
                .ToDictionaryAsync(g => g.LineId, g => g.Packed)
                .ConfigureAwait(false);

            // Each consolidation gets its own package, labelled with "AutoPack-" plus its
            // consolidation number.
            ErrorOr<ShippingPackage> shippingPackage = await this.GetNewShippingPackageAsync(
                    consolidation.Id,
                    device.Id,
                    "AutoPack-" + consolidation.PickTicketConsolidationNumber)
                .ConfigureAwait(false);

            if (shippingPackage.IsError)
            {
                return shippingPackage.Errors;
            }

            ShippingPackage package = shippingPackage.Value;

            // Loaded tracked, with Order included so the history log can record the order's
            // ExternalId.
            OrderFulfillment? targetFulfillment = await this._db.OrderFulfillments
                .Include(of => of.Order)
                .FirstOrDefaultAsync(of => of.Id == package.OrderFulfillmentId)
                .ConfigureAwait(false);

            if (targetFulfillment is null)
            {
                return Error.NotFound("General.NotFound", "Auto-pack target fulfillment not found.");
            }

            // OfType keeps only FulfillableConsolidationLine instances, and lines with zero or
            // negative quantity are skipped.
            foreach (FulfillableConsolidationLine consolidationLine in
                     consolidation.Lines.OfType<FulfillableConsolidationLine>().Where(l => l.Quantity > 0))
            {
                // With no packs for the line, alreadyPacked stays 0 and the whole line quantity is
                // packed.
                _ = packTotals.TryGetValue(consolidationLine.Id, out int alreadyPacked);
                int remainingQuantity = consolidationLine.Quantity - alreadyPacked;

                // Fully packed or over-packed lines get no item, no pack and no timestamp changes.
                if (remainingQuantity <= 0)
                {
                    continue;
                }

                consolidationConflictIds.Add(consolidationLine.Id);

                // Packing takes the line off its cart; the cart is kept as PreviousCartId.
                if (consolidationLine.CurrentCartId.HasValue)
                {
                    consolidationLine.PreviousCartId = consolidationLine.CurrentCartId;
                    consolidationLine.CurrentCartId = null;
                }

                // The pick ticket line is loaded through the include chain above and is cleared
                // from its cart the same way.
                if (consolidationLine.PickTicketLine.CurrentCartId.HasValue)
                {
                    consolidationLine.PickTicketLine.PreviousCartId =
                        consolidationLine.PickTicketLine.CurrentCartId;
                    consolidationLine.PickTicketLine.CurrentCartId = null;
                }

                // The package item and the pack below both carry the same remainder quantity
                // against the same package.
                this._db.ShippingPackageItems.Add(
                    new ShippingPackageItem()
                {
                    ShippingPackageId = package.Id,
                    FulfillableConsolidationLineId = consolidationLine.Id,
                    Quantity = remainingQuantity,
                    SerialNumber = consolidationLine.Serial?.SerialNumber ?? string.Empty,
                    LotNumber = consolidationLine.Lot?.LotNumber ?? string.Empty,
                });

                // The pack's LPN number is the package label, or empty when the label is null.
                this._db.Packs.Add(
                    new Pack()
                    {
                        FulfillableConsolidationLineId = consolidationLine.Id,
                        ShippingPackageId = package.Id,
                        Quantity = remainingQuantity,
                        LpnNumber = package.Label ?? string.Empty,
                        UserId = userId,
                        DeviceId = device.Id,
                        LotId = consolidationLine.LotId,
                        SerialId = consolidationLine.SerialId
                    });

                // A start time set by earlier partial packing is kept, while the completion time
                // is always overwritten.
                if (!consolidationLine.PackingStartedUtc.HasValue)
                {
                    consolidationLine.PackingStartedUtc = DateTime.UtcNow;
                }

                consolidationLine.PackingCompletedUtc = DateTime.UtcNow;
                consolidationLine.PackedBy = userEntity?.UserName;
            }

            // Saves the items, packs and line changes before the package's net weight is
            // recalculated; the second save persists whatever that recalculation changed.
            await this._db.SaveChangesAsync().ConfigureAwait(false);

            await this.RecalculateShippingPackageNetWeightAsync(package).ConfigureAwait(false);

            await this._db.SaveChangesAsync().ConfigureAwait(false);

            // A close error stops the whole call, even though this consolidation's packs are
            // already saved.
            ErrorOr<Success> closeResult = await this
                .CloseShippingPackageAsync(package.Id, userEntity?.UserName ?? string.Empty).ConfigureAwait(false);

            if (closeResult.IsError)
            {
                return closeResult.Errors;
            }

            // Printing runs only when VerifyAutoPrint is set; an ErrorCode above zero is only
            // logged, so a failed print does not undo or fail the packing.
            if (appSettings.VerifyAutoPrint)
            {
                ZZZLegacy.Models.LegacyImportResponse printResult = await this._printingService.PrintMessageAsync(
                    targetFulfillment.OrderFulfillmentNumber,
                    device.Name ?? string.Empty).ConfigureAwait(false);

                if (printResult.ErrorCode > 0)
                {
                    this._logger.LogError(
                        "Auto-pack print failure: {Message}",
                        printResult.Message);
                }
            }

            // The history record's user comes from the device's LastUserName, not from the userId
            // argument, and CustomField5 is stored as text.
            this._db.HistoryLogs.Add(new HistoryLog()
            {
                Type = HistoryLogRecordType.VerifyComplete,
                Device = device.Name ?? string.Empty,
                User = device.LastUserName ?? string.Empty,
                OrderNumber = targetFulfillment.OrderFulfillmentNumber,
                RecordDateTime = DateTime.UtcNow,
                CustomField1 = targetFulfillment.CustomField1,
                CustomField2 = targetFulfillment.CustomField2,
                CustomField3 = targetFulfillment.CustomField3,
                CustomField4 = targetFulfillment.CustomField4,
                CustomField5 = targetFulfillment.CustomField5?.ToString() ?? string.Empty,
                Attributes = targetFulfillment.Order?.ExternalId,
                Status = "Verified",
            });

            await this._db.SaveChangesAsync().ConfigureAwait(false);

            // Both events are published only after the history log is saved, once per packed
            // consolidation.
            await this._publisher.Publish(
                new OrderFulfillmentStateChangedEvent(targetFulfillment.Id, targetFulfillment.OrderId)).ConfigureAwait(false);

            await this._publisher.Publish(
                new PickTicketConsolidationStateChangedEvent(
                    consolidation.Id,
                    PickTicketConsolidationType.Fulfillable)).ConfigureAwait(false);
        }

        // Success is also returned when every line already had no remaining quantity, in which
        // case empty packages were still created and closed.
        return Result.Success;
    }
}
