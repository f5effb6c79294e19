/*
 * Builds the device-facing view of one pick ticket batch and checks whether a single ticket line
 * belongs to a device. GetPickBatchAsync first validates the user and their facility access. It
 * then resolves the batch's tickets, loads app settings, converts the tickets to responses and
 * summarizes the batch and its cart. EnsurePickTicketAssignedToDeviceAsync defers to the
 * batch-level check when the line's ticket is batched, and otherwise compares the line's own
 * device. Failures are returned as ErrorOr errors, not thrown.
 */
using LinqKit;
using ErrorOr;
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Extensions;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;
using ArgumentNullException = System.ArgumentNullException;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
	public async Task<ErrorOr<CYNOTIA.Mgr.Services.Picking.Models.PickTicketBatchResponse>> GetPickBatchAsync(
		int userId,
		Guid facilityId,
		Guid batchId,
		int deviceId,
		bool refresh)
	{
		User? val = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
		User? user = val;
		if (user == null)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.NotFound("General.NotFound", "User not found.", (Dictionary<string, object>)null);
		}
		// The checks run in order: a user with no facilities gets a validation error, and a user
		// lacking the requested facility gets a forbidden error.
		List<Guid> list = user.UserFacilities.Select((UserFacility uf) => uf.FacilityId).ToList();
		if (list.Count == 0)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.Validation("General.Validation", "User is not assigned a facility.", (Dictionary<string, object>)null);
		}
		if (!list.Contains(facilityId))
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.", (Dictionary<string, object>)null);
		}
		// The assembly-app flag falls back to false when the user group or its assembly settings
		// are null.
		IEnumerable<PickTicket> enumerable = await ResolveBatchForPickTicketsAsync(facilityId, user.UserGroupId, PickSessionMode.Batch, user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false, null, batchId, "", refresh).ConfigureAwait(false);
		IEnumerable<PickTicket> tickets = enumerable;
		// An empty ticket set ends the call with NotFound before app settings are loaded.
		if (!tickets.Any())
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.NotFound("General.NotFound", "No pick tickets assigned to device.", (Dictionary<string, object>)null);
		}
		AppSettings appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
		AppSettings appSettingsResolved = appSettings;
		if (appSettingsResolved == null)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.NotFound("General.NotFound", "Could not resolve app settings.", (Dictionary<string, object>)null);
		}
		List<CYNOTIA.Mgr.Services.Picking.Models.PickTicketResponse> pickTicketDtos = new List<CYNOTIA.Mgr.Services.Picking.Models.PickTicketResponse>();
		// Batch id, fallback sequence and cart type are all read from this first ticket only.
		PickTicket first = tickets.First();
		// The lines are not assigned to the device here, only marked active.
		// TrackLotInventory comes from app settings, which is why they must be resolved first.
		pickTicketDtos.AddRange(await ParsePickTicketBatchAsync(tickets, deviceId, lockLines: false, lockCart: true, appSettingsResolved.TrackLotInventory).ConfigureAwait(false));
		PickTicketBatch? batch = first.Batch;
		// The cart comes from the first line, across all tickets, that has a current cart; with
		// none, CartId is null and CartLabel is empty.
		PickTicketLine? pickTicketLine = tickets.SelectMany((PickTicket pt) => pt.PickTicketLines).FirstOrDefault((PickTicketLine l) => l.CurrentCartId.HasValue);
		return (ErrorOr<PickTicketBatchResponse>)new PickTicketBatchResponse
		{
			Id = first.BatchId,
			BatchNumber = (batch?.Name ?? string.Empty),
			PickMethod = PickingService.ResolveBatchPickMethod(tickets),
			Sequence = (batch?.Sequence ?? first.Sequence),
			CartType = (first.CartType?.Name ?? string.Empty),
			CartId = pickTicketLine?.CurrentCartId,
			CartLabel = (pickTicketLine?.CurrentCart?.Label ?? string.Empty),
			Rows = new int?(first.CartType?.CartCompartments.Max((CartCompartment c) => c.RowIdx) ?? 0),
			Cols = new int?(first.CartType?.CartCompartments.Max((CartCompartment c) => c.ColIdx) ?? 0),
			PickTickets = pickTicketDtos
		};
	}

	private async Task<ErrorOr<Success>> EnsurePickTicketAssignedToDeviceAsync(Guid lineId, int deviceId)
	{
		var line = await _db.PickTicketLines
			.Where(ptl => ptl.Id == lineId)
			.Select(ptl => new { ptl.DeviceId, ptl.PickTicket.BatchId })
			.FirstOrDefaultAsync()
			.ConfigureAwait(false);
		// A line id that matches nothing is reported as success.
		if (line == null)
		{
			return (ErrorOr<Success>)default(Success);
		}
		Guid? batchId = line.BatchId;
		// When the line's ticket is in a batch, the batch's device assignment decides and the
		// line's own DeviceId is not compared.
		if (batchId.HasValue)
		{
			return await EnsureBatchAssignedToDeviceAsync(batchId.Value, deviceId).ConfigureAwait(false);
		}
		return line.DeviceId == deviceId ? ((ErrorOr<Success>)default(Success)) : NotAssignedToDeviceError("pick ticket");
	}
}
