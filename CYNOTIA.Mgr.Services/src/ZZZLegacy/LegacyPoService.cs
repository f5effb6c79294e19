/*
 * Puts a legacy API in front of the PO service and the database context. Import and merge return
 * the service's ErrorOr result unchanged, while delete and the receipt calls turn a service error
 * into an exception. AddPoAsync and AddOrUpdatePoAsync work on the context directly: they check
 * the header, copy its fields through CopyHeaderAsync, build lines through
 * CreatePoDetailLineAsync, and save once at the end. An item that cannot be found clears the
 * change tracker, so nothing from that import is saved.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.PurchaseOrders;
using CYNOTIA.Mgr.Services.PurchaseOrders.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for legacy web APIs and some controller actions only. Import, merge, delete and
///     receipt approval go through <see cref="IPoService" />; the members that return nothing throw
///     <see cref="InvalidOperationException" /> when that service reports an error.
/// </summary>
[Obsolete("This is used for legacy web APIs and some controller actions only.")]
public class LegacyPoService(ManagerContext db, IPoService poService) : ILegacyPoService
{
	public Task<ErrorOr<Success>> ImportAsync(ImportPo data)
	{
		return poService.ImportAsync(data);
	}

	public Task<ErrorOr<Success>> MergePosAsync(IEnumerable<int> poList)
	{
		return poService.MergePosAsync(poList);
	}

	public async Task DeletePoAsync(int id)
	{
		ThrowOnError(await poService.DeleteAsync(id).ConfigureAwait(false));
	}

	public async Task RejectReceiptAsync(int id, int qty)
	{
		ThrowOnError(await poService.RejectReceiptAsync(id, qty).ConfigureAwait(false));
	}

	/// <summary>
	/// With rejected (the default) the part of the receipt above qty is rejected, so the receipt keeps
	/// qty; without it the receipt is approved and keeps its received quantity.
	/// </summary>
	public async Task ApproveReceiptAsync(int id, int qty, bool rejected = true)
	{
		// Only this branch goes through poService. The other branch writes the receipt row itself
		// and never touches its quantity.
		if (rejected)
		{
			ThrowOnError(await poService.ApproveReceiptAsync(id, qty).ConfigureAwait(false));
			return;
		}

		// The receipt is loaded as a tracked entity, so the status change below is written by
		// SaveChangesAsync.
		PoDetailReceipt? receipt = await db.PoDetailReceipts.FirstOrDefaultAsync(r => r.Id == id).ConfigureAwait(false);

		if (receipt == null)
		{
			throw new InvalidOperationException($"Could not find PO receipt {id}.");
		}

		receipt.ApprovalStatus = PoReceiptApprovalStatus.Approved;
		await db.SaveChangesAsync().ConfigureAwait(false);
	}

	public async Task<LegacyImportResponse> AddPoAsync(LegacyImportPoHeader poHeader)
	{
		if (poHeader == null)
		{
			return LegacyImportResponse.Error("PO data cannot be null.");
		}

		if (string.IsNullOrWhiteSpace(poHeader.PoNumber))
		{
			return LegacyImportResponse.Error("PO number can't be blank.");
		}

		// The duplicate check runs before anything is tracked, so a duplicate returns without
		// leaving changes in the context.
		bool exists = await db.PoHeaders.AnyAsync(p => p.PoNumber == poHeader.PoNumber).ConfigureAwait(false);

		if (exists)
		{
			return LegacyImportResponse.Duplicate("PO {0} already exists.", poHeader.PoNumber);
		}

		// CopyHeaderAsync runs before the header is added, so an unknown area returns with nothing
		// tracked.
		var po = new PoHeader { PoNumber = poHeader.PoNumber, Status = PoHeaderStatus.Available };
		LegacyImportResponse? error = await CopyHeaderAsync(poHeader, po).ConfigureAwait(false);

		if (error != null)
		{
			return error;
		}

		// Lines built below are attached to po.PoDetails, so they are tracked with the header and
		// saved in the same SaveChangesAsync.
		db.PoHeaders.Add(po);

		// A null detail list counts as no lines, so a header-only PO is still saved.
		foreach (LegacyImportPoDetail ipd in poHeader.PoDetails ?? [])
		{
			if (await CreatePoDetailLineAsync(ipd, po).ConfigureAwait(false) == null)
			{
				// Clearing the tracker drops the new header and any lines already built, along
				// with every other pending change in this context.
				db.ChangeTracker.Clear();
				return LegacyImportResponse.Error("Item {0} on line {1} not found.", ipd.ItemNumber, ipd.LineNumber);
			}
		}

		await db.SaveChangesAsync().ConfigureAwait(false);
		return LegacyImportResponse.Success("PO {0} added.", poHeader.PoNumber);
	}

	// An existing PO gets the header fields and its lines by line number; new lines are added.
	public async Task<LegacyImportResponse> AddOrUpdatePoAsync(LegacyImportPoHeader poHeader)
	{
		if (poHeader == null)
		{
			return LegacyImportResponse.Error("PO data cannot be null.");
		}

		// The lines are loaded with the header so that incoming lines can be matched by line
		// number in memory.
		PoHeader? po = await db.PoHeaders.Include(p => p.PoDetails).FirstOrDefaultAsync(p => p.PoNumber == poHeader.PoNumber).ConfigureAwait(false);

		if (po == null)
		{
			// An unknown PO number is handed to AddPoAsync, which also rejects a blank number.
			return await AddPoAsync(poHeader).ConfigureAwait(false);
		}

		LegacyImportResponse? error = await CopyHeaderAsync(poHeader, po).ConfigureAwait(false);

		if (error != null)
		{
			return error;
		}

		foreach (LegacyImportPoDetail ipd in poHeader.PoDetails ?? [])
		{
			PoDetail? line = po.PoDetails.FirstOrDefault(d => d.LineNumber == ipd.LineNumber);

			if (line == null)
			{
				// The new line joins po.PoDetails, so a later incoming line with the same number
				// updates it instead of adding a second one.
				line = await CreatePoDetailLineAsync(ipd, po).ConfigureAwait(false);

				if (line == null)
				{
					// The header fields already copied and earlier line updates are discarded as
					// well, because nothing has been saved yet.
					db.ChangeTracker.Clear();
					return LegacyImportResponse.Error("Item {0} on line {1} not found.", ipd.ItemNumber, ipd.LineNumber);
				}

				continue;
			}

			// The item of an existing line never changes. Quantity, unit and description are
			// overwritten, and Value keeps its old amount when none is sent.
			line.ExpectedQuantity = ipd.ExpectedQuantity;
			line.UOM = ipd.ExpectedQuantityUOM;
			line.Value = ipd.Value ?? line.Value;
			line.LineDescription = ipd.LineDescription;
		}

		await db.SaveChangesAsync().ConfigureAwait(false);
		return LegacyImportResponse.Success("PO {0} updated.", poHeader.PoNumber);
	}

	public async Task<PoDetail?> CreatePoDetailLineAsync(LegacyImportPoDetail ipd, PoHeader foundPo)
	{
		// Items are matched by exact item number. A null result tells both callers to abort the
		// whole import.
		ItemMaster? item = await db.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == ipd.ItemNumber).ConfigureAwait(false);

		if (item == null)
		{
			return null;
		}

		// When no Value is sent, a new line gets 0. The item is set as both the navigation and the
		// foreign key.
		var line = new PoDetail
		{
			PoHeader = foundPo,
			ItemMaster = item,
			ItemMasterId = item.Id,
			LineNumber = ipd.LineNumber,
			ExpectedQuantity = ipd.ExpectedQuantity,
			UOM = ipd.ExpectedQuantityUOM,
			Value = ipd.Value ?? 0,
			LineDescription = ipd.LineDescription,
			HostId = ipd.ExternalId,
			CustomField1 = ipd.CustomField1,
			CustomField2 = ipd.CustomField2,
			CustomField3 = ipd.CustomField3,
			CustomField4 = ipd.CustomField4,
			CustomField5 = ipd.CustomField5,
		};
		foundPo.PoDetails.Add(line);

		return line;
	}

	public async Task<LegacyResultBase> GetPoByPoNumber(string poNumber)
	{
		// The PO is read without tracking, with its lines included, and returned inside the
		// result.
		PoHeader? po = await db.PoHeaders.AsNoTracking().Include(p => p.PoDetails)
			.FirstOrDefaultAsync(p => p.PoNumber == poNumber).ConfigureAwait(false);

		if (po == null)
		{
			return LegacyOperationResult.Fail($"PO {poNumber} not found.");
		}

		return LegacyOperationResult.Success(po);
	}

	private async Task<LegacyImportResponse?> CopyHeaderAsync(LegacyImportPoHeader source, PoHeader po)
	{
		// A blank area leaves AreaId unchanged. An area name that matches no row stops the import
		// with an error response.
		if (!string.IsNullOrWhiteSpace(source.Area))
		{
			Area? area = await db.Areas.FirstOrDefaultAsync(a => a.Name == source.Area).ConfigureAwait(false);

			if (area == null)
			{
				return LegacyImportResponse.Error("Area {0} not found.", source.Area);
			}

			po.AreaId = area.Id;
		}

		// The other header fields are overwritten even when the source sends null. CreateDateTime
		// is the exception and is kept when none is sent.
		po.BolNumber = source.BolNumber;
		po.VendorName = source.VendorName;
		po.HostId = source.ExternalId;
		po.PoType = source.PoType;
		po.CustomField1 = source.CustomField1;
		po.CustomField2 = source.CustomField2;
		po.CustomField3 = source.CustomField3;
		po.CustomField4 = source.CustomField4;
		po.CustomField5 = source.CustomField5;
		po.ExpectedDateTime = source.ExpectedDateTime;
		po.CreateDateTime = source.CreateDateTime ?? po.CreateDateTime;
		return null;
	}

	/// <summary>
	/// Only the description of the first error is carried into the exception.
	/// </summary>
	private static void ThrowOnError(ErrorOr<Success> result)
	{
		if (result.IsError)
		{
			throw new InvalidOperationException(result.FirstError.Description);
		}
	}
}
