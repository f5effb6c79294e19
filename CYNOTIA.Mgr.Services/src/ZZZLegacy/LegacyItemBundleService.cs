/*
 * Keeps bundles as KitHeader rows with KitItem children and maps the legacy add, update and import
 * models onto them, returning ErrorOr results instead of throwing. CreateAsync and UpdateAsync
 * both check that the bundle number is unique and build the component list through BuildItemsAsync
 * before anything is saved. ImportAsync resolves item numbers to ids and passes a built model to
 * one of those two methods. Enable, disable and delete look the bundle up by id.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy item bundles are stored as KitHeader rows with their KitItem components.
/// </summary>
[Obsolete("Item bundles are replaced by ItemBom. Use IItemBomService for new order management.")]
public class LegacyItemBundleService(ManagerContext db) : ILegacyItemBundleService
{
	public async Task<ErrorOr<int>> CreateAsync(LegacyAddOrUpdateItemBundle data)
	{
		if (data == null)
		{
			return Error.Validation("General.Validation", "Bundle data cannot be null.");
		}

		if (string.IsNullOrWhiteSpace(data.BundleNumber))
		{
			return Error.Validation("General.Validation", "Bundle number can't be blank.");
		}

		// Uniqueness is checked by exact KitNumber match.
		bool exists = await db.Kits.AnyAsync(k => k.KitNumber == data.BundleNumber).ConfigureAwait(false);

		if (exists)
		{
			return Error.Conflict("General.Conflict", "A bundle with the same number already exists.");
		}

		ErrorOr<List<KitItem>> items = await BuildItemsAsync(data.Items).ConfigureAwait(false);

		if (items.IsError)
		{
			// Component errors are passed on unchanged, and nothing has been added to the context
			// yet.
			return items.Errors;
		}

		var kit = new KitHeader { KitNumber = data.BundleNumber, KitDescription = data.Description, Enabled = data.Enabled, Items = items.Value };
		db.Kits.Add(kit);
		await db.SaveChangesAsync().ConfigureAwait(false);

		return kit.Id;
	}

	public async Task<ErrorOr<Success>> UpdateAsync(LegacyAddOrUpdateItemBundle data)
	{
		if (data == null)
		{
			return Error.Validation("General.Validation", "Bundle data cannot be null.");
		}

		// The components are loaded with the header so the old ones can be removed below.
		KitHeader? kit = await db.Kits.Include(k => k.Items).FirstOrDefaultAsync(k => k.Id == data.Id).ConfigureAwait(false);

		if (kit == null)
		{
			return Error.NotFound("General.NotFound", "Could not find bundle.");
		}

		// This bundle's own id is excluded, so keeping the same number is not a conflict.
		bool exists = await db.Kits.AnyAsync(k => k.KitNumber == data.BundleNumber && k.Id != data.Id).ConfigureAwait(false);

		if (exists)
		{
			return Error.Conflict("General.Conflict", "A bundle with the same number already exists.");
		}

		ErrorOr<List<KitItem>> items = await BuildItemsAsync(data.Items).ConfigureAwait(false);

		if (items.IsError)
		{
			return items.Errors;
		}

		kit.KitNumber = data.BundleNumber;
		kit.KitDescription = data.Description;
		kit.Enabled = data.Enabled;
		// The old KitItem rows are deleted and the new list is attached; the one save below writes
		// both.
		db.KitItems.RemoveRange(kit.Items);
		kit.Items = items.Value;

		await db.SaveChangesAsync().ConfigureAwait(false);
		return Result.Success;
	}

	// An import replaces the components of the bundle with the same number, or creates it.
	public async Task<ErrorOr<Success>> ImportAsync(LegacyImportItemBundle data)
	{
		if (data == null)
		{
			return Error.Validation("General.Validation", "Bundle data cannot be null.");
		}

		var components = new List<LegacyAddOrUpdateItemBundleItem>();

		// Stops at the first unknown item number, before any bundle is read or written.
		foreach (LegacyImportItemBundleItem importItem in data.Items)
		{
			ItemMaster? item = await db.ItemMasters.FirstOrDefaultAsync(i => i.ItemNumber == importItem.ItemNumber).ConfigureAwait(false);

			if (item == null)
			{
				return Error.NotFound("General.NotFound", $"Item {importItem.ItemNumber} not found.");
			}

			components.Add(new LegacyAddOrUpdateItemBundleItem { ItemId = item.Id, Quantity = importItem.Quantity });
		}

		// Read without tracking; only its Id is used, to choose between update and create.
		KitHeader? existing = await db.Kits.AsNoTracking().FirstOrDefaultAsync(k => k.KitNumber == data.BundleNumber).ConfigureAwait(false);
		var model = new LegacyAddOrUpdateItemBundle
		{
			Id = existing?.Id ?? 0,
			BundleNumber = data.BundleNumber,
			Description = data.Description!,
			Enabled = data.Enabled,
			Items = components
		};

		if (existing != null)
		{
			return await UpdateAsync(model).ConfigureAwait(false);
		}

		ErrorOr<int> created = await CreateAsync(model).ConfigureAwait(false);
		// The new id is dropped; only success or the errors are passed on.
		return created.IsError ? created.Errors : Result.Success;
	}

	public Task<ErrorOr<Success>> EnableAsync(int bundleId)
	{
		return SetEnabledAsync(bundleId, true);
	}

	public Task<ErrorOr<Success>> DisableAsync(int bundleId)
	{
		return SetEnabledAsync(bundleId, false);
	}

	public async Task<ErrorOr<Success>> DeleteAsync(int bundleId)
	{
		KitHeader? kit = await db.Kits.Include(k => k.Items).FirstOrDefaultAsync(k => k.Id == bundleId).ConfigureAwait(false);

		if (kit == null)
		{
			return Error.NotFound("General.NotFound", "Could not find bundle.");
		}

		// The components are removed explicitly together with the header, in one save.
		db.KitItems.RemoveRange(kit.Items);
		db.Kits.Remove(kit);
		await db.SaveChangesAsync().ConfigureAwait(false);
		return Result.Success;
	}

	private async Task<ErrorOr<Success>> SetEnabledAsync(int bundleId, bool enabled)
	{
		KitHeader? kit = await db.Kits.FirstOrDefaultAsync(k => k.Id == bundleId).ConfigureAwait(false);

		if (kit == null)
		{
			return Error.NotFound("General.NotFound", "Could not find bundle.");
		}

		kit.Enabled = enabled;
		await db.SaveChangesAsync().ConfigureAwait(false);
		return Result.Success;
	}

	// Every component must name an existing item.
	private async Task<ErrorOr<List<KitItem>>> BuildItemsAsync(IEnumerable<LegacyAddOrUpdateItemBundleItem> components)
	{
		var items = new List<KitItem>();

		foreach (LegacyAddOrUpdateItemBundleItem component in components)
		{
			// Each component runs its own existence query. Duplicate item ids are not merged and
			// become separate KitItem rows.
			bool itemExists = await db.ItemMasters.AnyAsync(i => i.Id == component.ItemId).ConfigureAwait(false);

			if (!itemExists)
			{
				return Error.NotFound("General.NotFound", $"Bundle component item {component.ItemId} not found.");
			}

			items.Add(new KitItem { ItemMasterId = component.ItemId, Quantity = component.Quantity });
		}

		return items;
	}
}
