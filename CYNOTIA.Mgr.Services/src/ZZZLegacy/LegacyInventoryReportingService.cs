/*
 * Builds the legacy inventory summary report. It filters items by number and description
 * substrings, loads all their inventory rows in one query, then groups and totals them in memory
 * per item. Display turns each total into a report row with availability, case counts and cost.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Deprecated legacy inventory reporting service. The summary totals inventory per item, split by
/// area and by lot when the form asks for it; items without inventory are listed only with
/// IncludeZero.
/// </summary>
[Obsolete]
public class LegacyInventoryReportingService(ManagerContext db) : ILegacyInventoryReportingService
{
	/// <inheritdoc />
	public async Task<ErrorOr<List<LegacyInventoryDisplay>>> GetInventorySummaryAsync(LegacyReportInventorySummaryFormData data)
	{
		if (data == null)
		{
			return Error.Validation("General.Validation", "Report data cannot be null.");
		}

		IQueryable<ItemMaster> items = db.ItemMasters.AsNoTracking();

		if (!string.IsNullOrWhiteSpace(data.ItemNumber))
		{
			// Substring match, not equality; whether case matters depends on the database
			// collation.
			items = items.Where(i => i.ItemNumber.Contains(data.ItemNumber));
		}

		if (!string.IsNullOrWhiteSpace(data.ItemDescription))
		{
			items = items.Where(i => i.ItemDescription != null && i.ItemDescription.Contains(data.ItemDescription));
		}

		List<ItemMaster> itemList = await items.OrderBy(i => i.ItemNumber).ToListAsync().ConfigureAwait(false);
		List<int> itemIds = itemList.Select(i => i.Id).ToList();

		// Area and lot names become null when the location, area or lot is missing, so such rows
		// group together with the unsplit ones.
		var rows = await db.Inventories.AsNoTracking()
			.Where(i => itemIds.Contains(i.ItemMasterId))
			.Select(i => new
			{
				i.ItemMasterId,
				i.Quantity,
				i.AllocatedQuantity,
				Area = i.Location != null && i.Location.Area != null ? i.Location.Area.Name : null,
				Lot = i.Lot != null ? i.Lot.LotNumber : null,
			})
			.ToListAsync().ConfigureAwait(false);

		var result = new List<LegacyInventoryDisplay>();

		foreach (ItemMaster item in itemList)
		{
			// When a split is off, its key part is null, so all of the item's rows fall into one
			// group. Example: rows of 5 and 3 in area A and 0 in area B give A with 8 and, only
			// with IncludeZero, B with 0.
			var groups = rows.Where(r => r.ItemMasterId == item.Id)
				.GroupBy(r => (Area: data.ByArea ? r.Area : null, Lot: data.ByLot ? r.Lot : null))
				.ToList();

			// An item with no inventory row at all appears once with zeros, and only when
			// IncludeZero is set.
			if (groups.Count == 0)
			{
				if (data.IncludeZero)
				{
					result.Add(Display(item, 0, 0, null, null));
				}

				continue;
			}

			foreach (var group in groups)
			{
				int quantity = group.Sum(r => r.Quantity);

				if (quantity == 0 && !data.IncludeZero)
				{
					continue;
				}

				result.Add(Display(item, quantity, group.Sum(r => r.AllocatedQuantity), group.Key.Area, group.Key.Lot));
			}
		}

		return result;
	}

	private static LegacyInventoryDisplay Display(ItemMaster item, int quantity, int allocated, string? area, string? lot)
	{
		// A missing case quantity counts as 0, which makes both case figures 0 instead of dividing
		// by zero. Example: a quantity of 25 and a case quantity of 12 give 25/12, about 2.08
		// cases.
		int caseQty = item.CaseQuantity ?? 0;

		return new LegacyInventoryDisplay
		{
			ItemId = item.Id,
			Item = item.ItemNumber,
			ItemDescription = item.ItemDescription!,
			Category = item.Category!,
			Subcategory = item.SubCategory!,
			Department = item.Department!,
			Quantity = quantity,
			AllocatedQuantity = allocated,
			AvailableQuantity = quantity - allocated,
			CaseQty = caseQty,
			CaseQuantity = caseQty > 0 ? (decimal)quantity / caseQty : 0,
			AllocatedCaseQuantity = caseQty > 0 ? (decimal)allocated / caseQty : 0,
			EachUnitCost = item.UnitCost,
			InventoryCost = item.UnitCost * quantity,
			LocArea = area!,
			Lots = lot!,
		};
	}
}
