/*
 * Returns an order's packing lines for a device and user and, under certain settings, creates the
 * order's first shipping box. After checking that the device and user exist, it takes the lines
 * from GetPackingOrderLinesAsync and may ask the caller to print through a callback. It then keeps
 * only lines that still need packing. If shipping LPNs are enabled, the order has no boxes yet,
 * and the pack and pick totals differ, it calls AutoCreatePackingBoxAsync, writes a history log,
 * saves, and reports the new box through BoxAddedAction.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
    {
        public async Task<ErrorOr<IEnumerable<OldOrderMgmtPackingOrderLine>>> GetPackingOrderLinesWithAutoBoxAsync(OldOrderMgmtGetPackingOrderLinesWithAutoBoxData data)
        {
            // The device is loaded with its Location because the location name later fills
            // ShippingLocation on the box event.
            var device = (await _db.Devices
                .AsNoTracking()
                .Include(d => d.Location)
                .FirstOrDefaultAsync(d => d.Id == data.DeviceId)
                .ConfigureAwait(false));

            if (device == null)
                return Error.NotFound("General.NotFound", "Device not found.");

            var user = (await _userService.GetUserByIdAsync(data.UserId));

            if (user == null)
                return Error.NotFound("General.NotFound", "User not found.");

            // A user without a group or packing settings gives null here, and null does not stop
            // auto-boxing below.
            var packingSettings = user.UserGroup?.PackingSettings;
            var appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

            var packingResult = await GetPackingOrderLinesAsync(new OldOrderMgmtGetPackingOrderLines
            {
                UserId = data.UserId,
                DeviceId = data.DeviceId,
                OrderId = data.OrderId,
                CartId = data.CartId,
                CartCompartmentId = data.CartCompartmentId
            }).ConfigureAwait(false);

            // Errors from line loading are passed through before any print or box side effects
            // happen.
            if (packingResult.IsError)
                return packingResult.Errors;

            // Printing is requested before the auto-pack check, so it also runs when auto-pack is
            // turned off.
            if (appSettings.PackingAutoPrint)
                data.PrintToStationAction?.Invoke(data.DeviceId, data.OrderId);

            // Only an explicit None trigger returns early, and it returns every line, including
            // lines with nothing left to pack.
            if (packingSettings != null && packingSettings.AutoPackTrigger == AutoPackTriggerType.None)
                return packingResult.Value.ToArray();

            // Lines with quantities to pack of 0, 3 and 5 become [5, 3], so the largest line comes
            // first.
            var packableLines = packingResult.Value
                .Where(l => l.QtyToPack > 0)
                .OrderByDescending(l => l.QtyToPack)
                .ToList();

            // Both totals cover only the packable lines: to pack 3+5=8 against to pick 8 creates
            // no box, while to pick 10 does.
            var totalQtyToPack = packableLines.Sum(l => l.QtyToPack);
            var totalQtyToPick = packableLines.Sum(l => l.QtyToPick);

            if (totalQtyToPack > 0 && totalQtyToPick != totalQtyToPack && appSettings.CreateShippingLPN)
            {
                var orderHeader = (await _db.OrderHeaders.AsNoTracking()
                    .Include(oh => oh.ShippingBoxes)
                    .Include(oh => oh.ShippingInfo)
                    .FirstOrDefaultAsync(oh => oh.Id == data.OrderId)
                    .ConfigureAwait(false));

                // A box is created only when the order has none yet, so later calls do not add
                // more boxes.
                if (orderHeader.ShippingBoxes == null || !orderHeader.ShippingBoxes.Any())
                {
                    var createPackingBoxArgs = new OldOrderMgmtCreatePackingBox
                    {
                        OrderId = orderHeader.Id,
                        DeviceId = data.DeviceId
                    };

                    // The box config comes from the order's shipping info only when it is set;
                    // otherwise it is left at its default.
                    if (orderHeader.ShippingInfo.BoxConfigId.HasValue)
                        createPackingBoxArgs.BoxConfigId = orderHeader.ShippingInfo.BoxConfigId;

                    var packingBoxResult = await AutoCreatePackingBoxAsync(createPackingBoxArgs)
                        .ConfigureAwait(false);

                    if (packingBoxResult.IsError)
                        return packingBoxResult.Errors;

                    // totalQtyToPack > 0 means the list is not empty, so First() has a line; the
                    // line with the largest quantity is credited with the new box.
                    var firstLine = packableLines.First();
                    firstLine.ShippingBoxCount++;

                    var packingBoxAdded = new PackingBoxAdded
                    {
                        OrderNumber = orderHeader.OrderNumber,
                        BoxNumber = packingBoxResult.Value.BoxNumber,
                        Label = packingBoxResult.Value.Label ?? string.Empty,
                        Device = packingBoxResult.Value.Device ?? string.Empty,
                        User = packingBoxResult.Value.User ?? string.Empty,
                        ShippingLocation = device.Location?.Name ?? string.Empty,
                    };

                    _db.HistoryLogs.Add(new HistoryLog
                    {
                        OrderNumber = orderHeader.OrderNumber,
                        BoxLabel = packingBoxResult.Value.Label,
                        Device = packingBoxResult.Value.Device,
                        User = packingBoxResult.Value.User,
                        Type = HistoryLogRecordType.PackingBoxAdded,
                        RecordDateTime = DateTime.UtcNow,
                        CustomField1 = orderHeader.CustomField1,
                        CustomField2 = orderHeader.CustomField2,
                        CustomField3 = orderHeader.CustomField3,
                        CustomField4 = orderHeader.CustomField4,
                        CustomField5 = orderHeader.CustomField5 != null
                            ? orderHeader.CustomField5.Value.ToString()
                            : ""
                    });

                    // The save persists the history log, and the callback below runs only after
                    // the save succeeds.
                    await _db.SaveChangesAsync()
                        .ConfigureAwait(false);

                    data.BoxAddedAction?.Invoke(packingBoxAdded);
                }
            }

            // The lines returned here are the filtered and sorted ones, not the full result from
            // line loading.
            return ErrorOrFactory.From(packableLines.AsEnumerable());
        }
    }
}
