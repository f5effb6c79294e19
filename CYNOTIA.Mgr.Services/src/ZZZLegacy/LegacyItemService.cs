/*
 * Creates, updates and deletes ItemMaster rows from legacy import models in which related records
 * arrive as names: locations, zones and the client are looked up by name and turned into ids. Add
 * and update both run CopyAsync, which resolves every name before it copies any field and returns
 * an error response on the first miss. They then save and link the item's aliases through
 * IItemAliasService. ImportAsync is a separate ErrorOr path that fills only the fields the import
 * supplies.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.ItemAliases.Models;
using CYNOTIA.Mgr.Services.Items.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for legacy web APIs only. Items are matched by item number; home location,
///     dedicated locations, zones and client are looked up by name.
/// </summary>
[Obsolete("This is used for legacy web APIs only.")]
public class LegacyItemService(ManagerContext db, IItemAliasService itemAliasService) : ILegacyItemService
{
	public Task<ItemMaster?> LookupItemAsync(string itemNumber, bool track = false)
	{
		// Tracking is only wanted when the caller will change and save the item; plain lookups
		// skip it.
		IQueryable<ItemMaster> items = track ? db.ItemMasters : db.ItemMasters.AsNoTracking();
		return items.FirstOrDefaultAsync(i => i.ItemNumber == itemNumber);
	}

	public async Task<LegacyImportResponse> AddItemAsync(LegacyImportItemMaster itemMaster)
	{
		if (itemMaster == null || string.IsNullOrWhiteSpace(itemMaster.ItemNumber))
		{
			return LegacyImportResponse.Error("Item number can't be blank.");
		}

		bool exists = await db.ItemMasters.AnyAsync(i => i.ItemNumber == itemMaster.ItemNumber).ConfigureAwait(false);

		if (exists)
		{
			return LegacyImportResponse.Duplicate("Item {0} already exists.", itemMaster.ItemNumber);
		}

		var item = new ItemMaster { ItemNumber = itemMaster.ItemNumber };
		// Names are resolved before the item is added to the context, so an unknown name returns
		// without adding the item.
		LegacyImportResponse? error = await CopyAsync(itemMaster, item).ConfigureAwait(false);

		if (error != null)
		{
			return error;
		}

		db.ItemMasters.Add(item);
		await db.SaveChangesAsync().ConfigureAwait(false);
		// Aliases are linked after the item is saved. A failing alias gives its error response
		// while the item stays saved, and a null from ImportAliasesAsync yields the success
		// message.
		return await ImportAliasesAsync(itemMaster, item).ConfigureAwait(false) ?? LegacyImportResponse.Success("Item {0} added.", itemMaster.ItemNumber);
	}

	public async Task<LegacyImportResponse> AddOrUpdateItemAsync(LegacyImportItemMaster itemMaster)
	{
		if (itemMaster == null || string.IsNullOrWhiteSpace(itemMaster.ItemNumber))
		{
			return LegacyImportResponse.Error("Item number can't be blank.");
		}

		// Looked up with tracking so DoUpdateItemAsync changes and saves this same instance.
		ItemMaster? found = await LookupItemAsync(itemMaster.ItemNumber, true).ConfigureAwait(false);

		return found == null
			? await AddItemAsync(itemMaster).ConfigureAwait(false)
			: await DoUpdateItemAsync(itemMaster, found).ConfigureAwait(false);
	}

	public async Task<LegacyImportResponse> DoUpdateItemAsync(LegacyImportItemMaster itemMaster, ItemMaster? foundItem = null)
	{
		if (itemMaster == null)
		{
			return LegacyImportResponse.Error("Item data cannot be null.");
		}

		// An item passed in is used as is; otherwise a positive Id is used, and the item number is
		// looked up only when there is no Id.
		foundItem ??= itemMaster.Id > 0
			? await db.ItemMasters.FirstOrDefaultAsync(i => i.Id == itemMaster.Id).ConfigureAwait(false)
			: await LookupItemAsync(itemMaster.ItemNumber, true).ConfigureAwait(false);

		if (foundItem == null)
		{
			return LegacyImportResponse.Error("Item {0} not found.", itemMaster.ItemNumber);
		}

		LegacyImportResponse? error = await CopyAsync(itemMaster, foundItem).ConfigureAwait(false);

		if (error != null)
		{
			return error;
		}

		// The field changes from CopyAsync are saved before the aliases are linked.
		await db.SaveChangesAsync().ConfigureAwait(false);
		return await ImportAliasesAsync(itemMaster, foundItem).ConfigureAwait(false) ?? LegacyImportResponse.Success("Item {0} updated.", foundItem.ItemNumber);
	}

	public Task<LegacyImportResponse> UpdateItemAsync(LegacyImportItemMaster itemMaster)
	{
		return DoUpdateItemAsync(itemMaster);
	}

	// An item that still has inventory is kept.
	public async Task<LegacyImportResponse> DeleteItemAsync(int id, string updatedBy)
	{
		ItemMaster? item = await db.ItemMasters.FirstOrDefaultAsync(i => i.Id == id).ConfigureAwait(false);

		if (item == null)
		{
			return LegacyImportResponse.Error("Item {0} not found.", id);
		}

		// Any inventory row for the item, in any location or lot, blocks the delete.
		bool hasInventory = await db.Inventories.AnyAsync(i => i.ItemMasterId == id).ConfigureAwait(false);

		if (hasInventory)
		{
			return LegacyImportResponse.Error("Item {0} has inventory and can't be deleted.", item.ItemNumber);
		}

		// UpdatedBy is set on the entity being removed, so it carries the value into the save.
		item.UpdatedBy = updatedBy;
		db.ItemMasters.Remove(item);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return LegacyImportResponse.Success("Item {0} deleted.", item.ItemNumber);
	}

	public async Task<LegacyImportResponse> DeleteAllItemsAsync(string updatedBy)
	{
		// Items with inventory are left out without notice; the count in the message covers only
		// the items removed, and is 0 when none are.
		List<ItemMaster> items = await db.ItemMasters.Where(i => !db.Inventories.Any(inv => inv.ItemMasterId == i.Id)).ToListAsync().ConfigureAwait(false);

		foreach (ItemMaster item in items)
		{
			item.UpdatedBy = updatedBy;
		}

		db.ItemMasters.RemoveRange(items);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return LegacyImportResponse.Success("{0} items deleted.", items.Count);
	}

	public async Task<LegacyItemCheckResult> CheckForItemAsync(string value)
	{
		// Checked in this order, so a value that is both an item number and an alias reports Item.
		if (await db.ItemMasters.AnyAsync(i => i.ItemNumber == value).ConfigureAwait(false))
		{
			return LegacyItemCheckResult.Item;
		}

		if (await db.ItemAliases.AnyAsync(a => a.Value == value).ConfigureAwait(false))
		{
			return LegacyItemCheckResult.Alias;
		}

		if (await db.Kits.AnyAsync(k => k.KitNumber == value).ConfigureAwait(false))
		{
			return LegacyItemCheckResult.Bundle;
		}

		return LegacyItemCheckResult.None;
	}

	// Creates the item or updates the fields the import carries; returns the item id.
	public async Task<ErrorOr<int>> ImportAsync(ImportItem data)
	{
		if (data == null || string.IsNullOrWhiteSpace(data.ItemNumber))
		{
			return Error.Validation("General.Validation", "Item number can't be blank.");
		}

		ItemMaster? item = await db.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == data.ItemNumber).ConfigureAwait(false);

		if (item == null)
		{
			// A new item starts active; an existing item keeps its IsActive.
			item = new ItemMaster { ItemNumber = data.ItemNumber, IsActive = true };
			db.ItemMasters.Add(item);
		}

		// Each null field keeps the current value, so an import can change a single field without
		// clearing the others.
		item.ItemDescription = data.ItemDescription ?? item.ItemDescription;
		item.Category = data.Category ?? item.Category;
		item.SubCategory = data.Subcategory ?? item.SubCategory;
		item.Department = data.Department ?? item.Department;
		item.MasterItemNumber = data.MasterItem ?? item.MasterItemNumber;
		item.ItemWeight = data.ItemWeight ?? item.ItemWeight;
		item.ItemCube = data.ItemCube ?? item.ItemCube;
		item.Length = data.Length ?? item.Length;
		item.Width = data.Width ?? item.Width;
		item.Height = data.Height ?? item.Height;
		item.UnitCost = data.ItemUnitCost ?? item.UnitCost;
		item.CaseQuantity = data.CaseQuantity ?? item.CaseQuantity;
		item.RequireLotNumber = data.RequireLotNumber ?? item.RequireLotNumber;
		item.RequireSerialNumber = data.RequireSerialNumber ?? item.RequireSerialNumber;

		// Only null skips the lookup here, unlike CopyAsync, which also skips blank names.
		if (data.HomeLocation != null)
		{
			Location? home = await db.Locations.FirstOrDefaultAsync(l => l.Name == data.HomeLocation).ConfigureAwait(false);

			if (home == null)
			{
				// Returns before the save, so this call writes none of the field changes above.
				return Error.NotFound("General.NotFound", $"Location {data.HomeLocation} not found.");
			}

			item.HomeLocationId = home.Id;
		}

		await db.SaveChangesAsync().ConfigureAwait(false);
		return item.Id;
	}

	/// <summary>
	/// Returns null on success, or an error response for the first name that matches nothing. All
	/// lookups come before the field copy below, so an error leaves those fields untouched.
	/// </summary>
	private async Task<LegacyImportResponse?> CopyAsync(LegacyImportItemMaster source, ItemMaster item)
	{
		if (!string.IsNullOrWhiteSpace(source.HomeLocation))
		{
			Location? home = await db.Locations.FirstOrDefaultAsync(l => l.Name == source.HomeLocation).ConfigureAwait(false);

			if (home == null)
			{
				return LegacyImportResponse.Error("Location {0} not found.", source.HomeLocation);
			}

			item.HomeLocationId = home.Id;
		}

		if (!string.IsNullOrWhiteSpace(source.PreferredPutawayLocation))
		{
			Location? preferred = await db.Locations.FirstOrDefaultAsync(l => l.Name == source.PreferredPutawayLocation).ConfigureAwait(false);

			if (preferred == null)
			{
				return LegacyImportResponse.Error("Location {0} not found.", source.PreferredPutawayLocation);
			}

			item.PreferredPutawayLocationId = preferred.Id;
		}

		if (!string.IsNullOrWhiteSpace(source.PutawayZone))
		{
			Zone? zone = await db.Zones.FirstOrDefaultAsync(z => z.Name == source.PutawayZone).ConfigureAwait(false);

			if (zone == null)
			{
				return LegacyImportResponse.Error("Zone {0} not found.", source.PutawayZone);
			}

			item.PutawayZoneId = zone.Id;
		}

		if (!string.IsNullOrWhiteSpace(source.ReplenishmentZone))
		{
			Zone? zone = await db.Zones.FirstOrDefaultAsync(z => z.Name == source.ReplenishmentZone).ConfigureAwait(false);

			if (zone == null)
			{
				return LegacyImportResponse.Error("Zone {0} not found.", source.ReplenishmentZone);
			}

			item.ReplenishmentZoneId = zone.Id;
		}

		if (!string.IsNullOrWhiteSpace(source.Client))
		{
			Client? client = await db.Clients.FirstOrDefaultAsync(c => c.ClientName == source.Client).ConfigureAwait(false);

			if (client == null)
			{
				return LegacyImportResponse.Error("Client {0} not found.", source.Client);
			}

			item.ClientId = client.Id;
		}

		// The dedicated locations replace the item's, as IItemUpdateService does.
		List<Location> dedicated = new();

		// A null list and blank names are skipped; the first unknown name ends the copy with an
		// error.
		foreach (string name in (source.DedicatedLocations ?? []).Where(n => !string.IsNullOrWhiteSpace(n)))
		{
			Location? location = await db.Locations.FirstOrDefaultAsync(l => l.Name == name).ConfigureAwait(false);

			if (location == null)
			{
				return LegacyImportResponse.Error("Location {0} not found.", name);
			}

			dedicated.Add(location);
		}

		// A saved item gets its current dedicated locations loaded so that Clear removes those
		// links; a new item has no Id yet and nothing to load.
		if (item.Id > 0)
		{
			await db.Entry(item).Collection(i => i.DedicatedLocations).LoadAsync().ConfigureAwait(false);
		}

		// With no names given, the item ends with no dedicated locations.
		item.DedicatedLocations.Clear();
		dedicated.ForEach(item.DedicatedLocations.Add);

		// Unlike ImportAsync, these fields are overwritten, so a null in the source clears the
		// field. Length, Width and Height fall back to 0, and Value keeps its current value when
		// the source has none.
		item.Category = source.Category;
		item.SubCategory = source.Subcategory;
		item.ItemDescription = source.ItemDescription;
		item.ItemWeight = (decimal)source.ItemWeight;
		item.ItemCube = (decimal)source.ItemCube;
		item.Length = source.Length ?? 0;
		item.Width = source.Width ?? 0;
		item.Height = source.Height ?? 0;
		item.ImageUrl = source.ImageUrl;
		item.PickfaceMinQuantity = source.PickfaceMinQuantity;
		item.PickfaceMaxQuantity = source.PickfaceMaxQuantity;
		item.AreaMinQuantity = source.AreaMinQuantity;
		item.AreaMaxQuantity = source.AreaMaxQuantity;
		item.CellMaxQuantity = source.CellMaxQuantity;
		item.ReorderPoint = source.ReorderPoint;
		item.Department = source.Department;
		item.MasterItemNumber = source.MasterItem;
		item.EnableRestock = source.EnableReplenish;
		item.RequireLotNumber = source.RequireLotNumber;
		item.RequireSerialNumber = source.RequireSerialNumber;
		item.CustomField1 = source.CustomField1;
		item.CustomField2 = source.CustomField2;
		item.CustomField3 = source.CustomField3;
		item.CustomField4 = source.CustomField4;
		item.UnitCost = (decimal)source.ItemUnitCost;
		item.CaseQuantity = source.CaseQuantity;
		item.ExternalId = source.ExternalId;
		item.HTSCode = source.HTSCode;
		item.CountryOfOrigin = source.CountryOfOrigin;
		item.Value = source.Value ?? item.Value;
		item.IsHazardous = source.IsHazardous;
		item.IsActive = source.IsActive;
		return null;
	}

	// Links the alias values to the saved item through the item alias import, which reuses an
	// alias of the same value and leaves a link already there as it is.
	private async Task<LegacyImportResponse?> ImportAliasesAsync(LegacyImportItemMaster source, ItemMaster item)
	{
		// Aliases with a blank value are skipped. The first failing link ends the loop with an
		// error that names the alias and the service's first error.
		foreach (ItemAliasImport alias in (source.ItemAliasValues ?? []).Where(a => !string.IsNullOrWhiteSpace(a.Value)))
		{
			ErrorOr<Success> linked = await itemAliasService.ImportAsync(new ImportItemAlias { Value = alias.Value, ItemNumber = item.ItemNumber, Description = alias.Description, Quantity = alias.Quantity }).ConfigureAwait(false);

			if (linked.IsError)
			{
				return LegacyImportResponse.Error("Alias {0}: {1}", alias.Value, linked.FirstError.Description);
			}
		}

		// null tells the callers to return their own success response.
		return null;
	}
}
