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
		// Membership is checked in order: no facilities gives a validation error, a facility not
		// in the list gives forbidden.
		List<Guid> list = user.UserFacilities.Select((UserFacility uf) => uf.FacilityId).ToList();
		if (list.Count == 0)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.Validation("General.Validation", "User is not assigned a facility.", (Dictionary<string, object>)null);
		}
		if (!list.Contains(facilityId))
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.", (Dictionary<string, object>)null);
		}
		// This runs before tickets are resolved, so the lookup below sees the batch's device after
		// normalization.
		await NormalizeBatchDeviceAsync(batchId).ConfigureAwait(false);
		// Batch mode with a null device and an empty search string. The tickets come back scoped
		// to batchId and the user's group, and refresh is passed straight through.
		IEnumerable<PickTicket> enumerable = await ResolveBatchForPickTicketsAsync(facilityId, user.UserGroupId, PickSessionMode.Batch, user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false, null, batchId, "", refresh).ConfigureAwait(false);
		IEnumerable<PickTicket> tickets = enumerable;
		// An empty result is reported as not found rather than as a batch with no tickets.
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
		PickTicket first = tickets.First();
		// Manifest orders are not allocated here, and inventory summaries are attached.
		// TrackLotInventory comes from app settings, which is why they must be resolved first.
		pickTicketDtos.AddRange(await ParsePickTicketBatchAsync(tickets, deviceId, allocateManifestOrders: false, attachInventorySummary: true, appSettingsResolved.TrackLotInventory).ConfigureAwait(false));
		PickTicketBatch? batch = first.Batch;
		// The first line in ticket order that has a cart supplies the cart for the whole batch.
		// Lines without a cart are skipped, and if none has one, CartId is null and CartLabel is
		// empty.
		PickTicketLine? pickTicketLine = tickets.SelectMany((PickTicket pt) => pt.PickTicketLines).FirstOrDefault((PickTicketLine l) => l.CurrentCartId.HasValue);
		return (ErrorOr<PickTicketBatchResponse>)new PickTicketBatchResponse
		{
			// Id, cart type and grid all come from the first ticket, so tickets in one batch are
			// expected to share a cart type.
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

	public async Task<ErrorOr<CYNOTIA.Mgr.Services.Picking.Models.PickTicketBatchResponse>> GetPickTicketAsync(
		int userId,
		Guid facilityId,
		Guid pickTicketId,
		int deviceId,
		bool refresh)
	{
		User? val = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
		User? user = val;
		if (user == null)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.NotFound("General.NotFound", "User not found.", (Dictionary<string, object>)null);
		}
		List<Guid> list = user.UserFacilities.Select((UserFacility uf) => uf.FacilityId).ToList();
		if (list.Count == 0)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.Validation("General.Validation", "User is not assigned a facility.", (Dictionary<string, object>)null);
		}
		if (!list.Contains(facilityId))
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.Forbidden("General.Forbidden", "User does not have access to the requested facility.", (Dictionary<string, object>)null);
		}
		// Same access checks as GetPickBatchAsync. Here the resolver can return its own error,
		// which is passed through unchanged.
		ErrorOr<IEnumerable<PickTicket>> enumerable = await ResolvePickTicketForTicketAsync(facilityId, user.UserGroupId, PickSessionMode.Batch, user.UserGroup?.AssemblySettings?.EnableAssemblyApp ?? false, null, pickTicketId, refresh).ConfigureAwait(false);
		ErrorOr<IEnumerable<PickTicket>> tickets = enumerable;
		if (tickets.IsError)
		{
			return (ErrorOr<PickTicketBatchResponse>)tickets.FirstError;
		}
		if (!tickets.Value.Any())
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.NotFound("General.NotFound", "No pick tickets assigned to device.", (Dictionary<string, object>)null);
		}
		AppSettings appSettings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
		AppSettings appSettingsResolved = appSettings;
		if (appSettingsResolved == null)
		{
			return (ErrorOr<PickTicketBatchResponse>)Error.NotFound("General.NotFound", "Could not resolve app settings.", (Dictionary<string, object>)null);
		}
		// Among the batch's tickets that are not closed, cancelled, fulfilled or marked ready, the
		// one with the lowest Sequence becomes the ticket reported. If none qualify, MinBy yields
		// null and the pt.Id read below throws.
		PickTicket pt = tickets.Value.First().Batch.PickTickets.Where((PickTicket x) => !x.IsClosed && !x.IsCancelled && !x.IsFulfilled && x.Ready == null).MinBy((PickTicket x) => x.Sequence);
		List<CYNOTIA.Mgr.Services.Picking.Models.PickTicketResponse> pickTicketDtos = new List<CYNOTIA.Mgr.Services.Picking.Models.PickTicketResponse>();
		// Passing pt.Id marks the ticket selected above among those parsed.
		pickTicketDtos.AddRange(await ParsePickTicketBatchAsync(tickets.Value, deviceId, allocateManifestOrders: false, attachInventorySummary: true, appSettingsResolved.TrackLotInventory, pt.Id));
		PickTicketBatch? batch = pt.Batch;
		PickTicketLine? pickTicketLine = tickets.Value.SelectMany((PickTicket pt) => pt.PickTicketLines).FirstOrDefault((PickTicketLine l) => l.CurrentCartId.HasValue);
		return (ErrorOr<PickTicketBatchResponse>)new PickTicketBatchResponse
		{
			// Id is the ticket's Id, not the batch's. PickMethod comes from the ticket itself
			// rather than being derived from the batch.
			Id = pt.Id,
			BatchNumber = (batch?.Name ?? string.Empty),
			PickMethod = pt.PickMethodGroup,
			Sequence = (batch?.Sequence ?? pt.Sequence),
			CartType = (pt.CartType?.Name ?? string.Empty),
			CartId = (pickTicketLine?.CurrentCartId ?? pt.PickTicketLines.FirstOrDefault((PickTicketLine x) => x.CurrentCartId != default(int?))?.CurrentCartId),
			CartLabel = (pickTicketLine?.CurrentCart?.Label ?? pt.PickTicketLines.FirstOrDefault((PickTicketLine x) => x.CurrentCartId != default(int?))?.CurrentCart?.Label),
			Rows = new int?(pt.CartType?.CartCompartments.Max((CartCompartment c) => c.RowIdx) ?? 0),
			Cols = new int?(pt.CartType?.CartCompartments.Max((CartCompartment c) => c.ColIdx) ?? 0),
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
		if (line == null)
		{
			// A line that does not exist counts as a pass, so an unknown lineId never yields a
			// device error here.
			return (ErrorOr<Success>)default(Success);
		}
		Guid? batchId = line.BatchId;
		// A line on a batched ticket is checked against the batch's device assignment, and its own
		// DeviceId is ignored.
		if (batchId.HasValue)
		{
			return await EnsureBatchAssignedToDeviceAsync(batchId.Value, deviceId).ConfigureAwait(false);
		}
		return line.DeviceId == deviceId ? ((ErrorOr<Success>)default(Success)) : NotAssignedToDeviceError("pick ticket");
	}
}
