/*
 * Manages item aliases, which are alternate values stored in ItemAliases and tied to ItemMasters
 * in two ways. One is an ItemMetadata row that carries the alias id, a description and a quantity.
 * The other is the many-to-many ItemMasters/ItemAliases navigation. Methods that add a link set
 * both sides together, and the removal methods delete the metadata row. Expected failures come
 * back as ErrorOr errors rather than exceptions. New alias values are checked case-insensitively
 * against existing aliases, item numbers and kit numbers. CreateAndLinkToItemsAsync chains
 * CreateAsync into LinkAliasToItemsAsync, and everything runs through one injected ManagerContext.
 */
using ErrorOr;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ItemAliases.Models;


namespace CYNOTIA.Mgr.Services.ItemAliases
{
    public class ItemAliasService : IItemAliasService
    {
        /// <summary>
        /// Every method queries and saves through this one context, so entities tracked by one call
        /// stay tracked for later calls on the same instance.
        /// </summary>
        private readonly ManagerContext _db;

        public ItemAliasService(ManagerContext db)
        {
            _db = db;
        }

        /// <summary>
        /// Reads untracked, because the result is only projected and never saved. An item with no
        /// aliases yields an empty sequence; NotFound is returned only when the item id itself has
        /// no match.
        /// </summary>
        public async Task<ErrorOr<IEnumerable<ItemAliasInfo>>> GetAliasesForItem(int itemId)
        {
            const string NOT_FOUND_DESCRIPT = "Could not find item from the given id.";

            ItemMaster? item = await _db.ItemMasters
                .AsNoTracking()
                .Include(i => i.ItemMetadataList)
                    .ThenInclude(iml => iml.ItemAlias)
                .FirstOrDefaultAsync(i => i.Id == itemId);

            if (item is null)
            {
                return Error.NotFound(NOT_FOUND_DESCRIPT);
            }

            // Metadata rows without an alias are skipped. For example, an item with three metadata
            // rows, one of them with a null ItemAliasId, yields two entries. Each entry's Id is
            // the alias id, not the metadata row id, while Description and Quantity come from the
            // metadata row.
            return item.ItemMetadataList
                .Where(im => im.ItemAliasId != null)
                .Select(im => new ItemAliasInfo
                {
                    Id = im.ItemAliasId.GetValueOrDefault(),
                    ItemId = item.Id,
                    Description = im.Description,
                    Value = im.ItemAlias?.Value,
                    Quantity = im.Quantity
                }).ToArray();
        }

        /// <summary>
        /// Returns the new alias id. The checks run in a fixed order (blank, existing alias, item
        /// number, kit number), and the first one that fails decides the error. The value is stored
        /// exactly as passed in, without trimming or case change.
        /// </summary>
        public async Task<ErrorOr<int>> CreateAsync(string value)
        {
            const string BLANK_ERR_DESCRIPT = "Alias value can't be blank.";
            const string EXISTING_ALIAS_ERR_DESCRIPT = "An item alias already exists with the same value.";
            const string EXISTING_ITEM_ERR_DESCRIPT = "An item already exists with the same number.";
            const string EXISTING_BUNDLE_ERR_DESCRIPT = "An item bundle already exists with the same number.";

            // Null, empty and whitespace-only values are all rejected here, before any database
            // query.
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return Error.Validation(description: BLANK_ERR_DESCRIPT);
            }

            // Both sides are upper-cased, so "ab-1" collides with an existing "AB-1".
            if (await _db.ItemAliases.AnyAsync(ia => ia.Value.ToUpper() == value.ToUpper()).ConfigureAwait(false))
            {
                return Error.Conflict(description: EXISTING_ALIAS_ERR_DESCRIPT);
            }

            // Check for existing item and item bundle
            if (await _db.ItemMasters.AnyAsync(i => i.ItemNumber.ToUpper() == value.ToUpper()).ConfigureAwait(false))
            {
                return Error.Conflict(description: EXISTING_ITEM_ERR_DESCRIPT);
            }
            if (await _db.Kits.AnyAsync(b => b.KitNumber.ToUpper() == value.ToUpper()).ConfigureAwait(false))
            {
                return Error.Conflict(description: EXISTING_BUNDLE_ERR_DESCRIPT);
            }

            var entity = new ItemAlias
            {
                Value = value
            };

            _db.ItemAliases.Add(entity);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // This is the key assigned to the entity by the save just above.
            return entity.Id;
        }

        /// <summary>
        /// The item is loaded before the conflict checks, so a missing item reports NotFound even
        /// when the value would also conflict. There are two saves: if the second one fails, the
        /// alias row from the first save stays without a link.
        /// </summary>
        public async Task<ErrorOr<Success>> CreateAndLinkToItemAsync(string value, int itemId, int qty, string description = "")
        {
            const string BLANK_ERR_DESCRIPT = "Alias value can't be blank.";
            const string NOT_FOUND_ITEM_DESCRIPT = "Could not find item.";
            const string EXISTING_ALIAS_ERR_DESCRIPT = "An item alias already exists with the same value.";
            const string EXISTING_ITEM_ERR_DESCRIPT = "An item already exists with the same number.";
            const string EXISTING_BUNDLE_ERR_DESCRIPT = "An item bundle already exists with the same number.";

            if (string.IsNullOrWhiteSpace(value))
            {
                return Error.Validation(description: BLANK_ERR_DESCRIPT);
            }

            ItemMaster? item = await _db.ItemMasters
                .Include(im => im.ItemMetadataList)
                .FirstOrDefaultAsync(i => i.Id == itemId)
                .ConfigureAwait(false);

            if (item is null)
            {
                return Error.NotFound(description: NOT_FOUND_ITEM_DESCRIPT);
            }

            if (await _db.ItemAliases.AnyAsync(ia => ia.Value.ToUpper() == value.ToUpper()).ConfigureAwait(false))
            {
                return Error.Conflict(description: EXISTING_ALIAS_ERR_DESCRIPT);
            }

            // Check for existing item and item bundle
            if (await _db.ItemMasters.AnyAsync(i => i.ItemNumber.ToUpper() == value.ToUpper()).ConfigureAwait(false))
            {
                return Error.Conflict(description: EXISTING_ITEM_ERR_DESCRIPT);
            }
            if (await _db.Kits.AnyAsync(b => b.KitNumber.ToUpper() == value.ToUpper()).ConfigureAwait(false))
            {
                return Error.Conflict(description: EXISTING_BUNDLE_ERR_DESCRIPT);
            }

            var entity = new ItemAlias
            {
                Value = value,
                ItemMasters = new List<ItemMaster>()
            };

            _db.ItemAliases.Add(entity);
            // The alias is saved first so that its generated Id is available for the metadata
            // row's ItemAliasId.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            var meta = new ItemMetadata
            {
                ItemAliasId = entity.Id,
                Description = description,
                Quantity = qty
            };
            // The metadata row and the navigation link are added together, as in the other linking
            // methods, so both sides agree after the save.
            item.ItemMetadataList.Add(meta);
            entity.ItemMasters.Add(item);

            _db.ItemMetadata.Add(meta);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return new Success();
        }

        /// <summary>
        /// If the item ids turn out invalid, for example an empty list, the alias has already been
        /// saved by CreateAsync. In that case the caller gets the link errors while the unlinked
        /// alias remains.
        /// </summary>
        public async Task<ErrorOr<int>> CreateAndLinkToItemsAsync(string value, IEnumerable<int> itemIds, int qty, string description = "")
        {
            var createResponse = await CreateAsync(value).ConfigureAwait(false);
            if (createResponse.IsError)
            {
                return createResponse.Errors;
            }

            var linkResponse = await LinkAliasToItemsAsync(createResponse.Value, itemIds, qty, description).ConfigureAwait(false);
            if (linkResponse.IsError)
            {
                return linkResponse.Errors;
            }

            return createResponse.Value;
        }

        /// <summary>
        /// Returns Conflict when the item already appears in the alias's loaded ItemMasters, so
        /// calling it twice for the same pair does not create a second metadata row.
        /// </summary>
        public async Task<ErrorOr<Success>> LinkAliasToItemAsync(int aliasId, int itemId, int qty, string description = "")
        {
            const string NOT_FOUND_ALIAS_DESCRIPT = "Could not find item alias.";
            const string NOT_FOUND_ITEM_DESCRIPT = "Could not find item.";
            const string CONFLICT_DESCRIPT = "Item already linked to alias.";

            ItemAlias? alias = await _db.ItemAliases
                .Include(ia => ia.ItemMasters)
                .FirstOrDefaultAsync(a => a.Id == aliasId)
                .ConfigureAwait(false);
            if (alias is null)
            {
                return Error.NotFound(description: NOT_FOUND_ALIAS_DESCRIPT);
            }

            ItemMaster? item = await _db.ItemMasters
                .Include(im => im.ItemMetadataList)
                .FirstOrDefaultAsync(i => i.Id == itemId)
                .ConfigureAwait(false);
            if (item is null)
            {
                return Error.NotFound(description: NOT_FOUND_ITEM_DESCRIPT);
            }

            // Both entities come from the same tracking context, so the item loaded above is
            // compared against the alias's Include-loaded collection.
            if (alias.ItemMasters.Contains(item))
            {
                return Error.Conflict(description: CONFLICT_DESCRIPT);
            }

            var meta = new ItemMetadata
            {
                ItemAliasId = alias.Id,
                Description = description,
                Quantity = qty
            };
            item.ItemMetadataList.Add(meta);
            alias.ItemMasters.Add(item);

            _db.ItemMetadata.Add(meta);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return new Success();
        }

        /// <summary>
        /// Ids with no matching item are ignored; NotFound is returned only when none match. For
        /// ids {1, 2, 99}, where item 1 is already linked and 99 does not exist, only item 2 gets a
        /// new metadata row. Every new link receives the same qty and description.
        /// </summary>
        public async Task<ErrorOr<Success>> LinkAliasToItemsAsync(int aliasId, IEnumerable<int> itemIds, int qty, string description = "")
        {
            const string VALIDATE_DESCRIPT = "At least one item must be provided to link to an alias.";
            const string NOT_FOUND_ALIAS_DESCRIPT = "Could not find item alias.";
            const string NOT_FOUND_ITEM_DESCRIPT = "Could not find item.";

            if (itemIds == null || !itemIds.Any())
            {
                return Error.Validation(description: VALIDATE_DESCRIPT);
            }

            ItemAlias? alias = await _db.ItemAliases
                .Include(ia => ia.ItemMasters)
                .FirstOrDefaultAsync(a => a.Id == aliasId)
                .ConfigureAwait(false);
            if (alias is null)
            {
                return Error.NotFound(description: NOT_FOUND_ALIAS_DESCRIPT);
            }

            // The Contains filter becomes a single query over all the ids, and a duplicate id
            // still returns its item only once.
            var items = await _db.ItemMasters
                .Include(im => im.ItemMetadataList)
                .Where(i => itemIds.Contains(i.Id))
                .ToListAsync()
                .ConfigureAwait(false);
            if (!items.Any())
            {
                return Error.NotFound(description: NOT_FOUND_ITEM_DESCRIPT);
            }

            bool changed = false;
            // Items that are already linked are skipped rather than reported, so a call where
            // every item is already linked still returns Success.
            foreach (var item in items)
            {
                if (alias.ItemMasters.Contains(item))
                {
                    continue;
                }

                changed = true;
                var meta = new ItemMetadata
                {
                    ItemAliasId = alias.Id,
                    Description = description,
                    Quantity = qty
                };
                item.ItemMetadataList.Add(meta);
                alias.ItemMasters.Add(item);

                _db.ItemMetadata.Add(meta);
            }

            // When every item was skipped, nothing is saved.
            if (changed)
            {
                // In case this code ever allows for updates to existing mapping, save when any item changes.
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            return new Success();
        }

        /// <summary>
        /// Finds or creates an alias by value and links it to the item found by item number, with
        /// both matches case-insensitive. Unlike CreateAsync, it does not check the value against
        /// item or kit numbers. When the link already exists it returns Success and leaves that
        /// link's description and quantity as they are.
        /// </summary>
        public async Task<ErrorOr<Success>> ImportAsync(ImportItemAlias data)
        {
            const string NOT_FOUND_ITEM_DESCRIPT = "Could not find item.";

            ItemAlias? alias = await _db.ItemAliases
                .Include(ia => ia.ItemMasters)
                .FirstOrDefaultAsync(a => a.Value.ToUpper() == data.Value.ToUpper())
                .ConfigureAwait(false);

            // The item is looked up before any alias is created, so an unknown item number returns
            // NotFound without adding an alias row.
            ItemMaster? item = await _db.ItemMasters
                .Include(im => im.ItemMetadataList)
                .FirstOrDefaultAsync(i => i.ItemNumber.ToUpper() == data.ItemNumber.ToUpper())
                .ConfigureAwait(false);
            if (item is null)
            {
                return Error.NotFound(description: NOT_FOUND_ITEM_DESCRIPT);
            }

            if (alias is null)
            {
                alias = new ItemAlias
                {
                    Value = data.Value
                };
                _db.ItemAliases.Add(alias);
                // This save happens only for a new alias, so that alias.Id exists before the
                // metadata row is built.
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            if (alias.ItemMasters.Contains(item))
            {
                return new Success();
            }

            var meta = new ItemMetadata
            {
                ItemAliasId = alias.Id,
                Description = data.Description,
                Quantity = data.Quantity
            };
            item.ItemMetadataList.Add(meta);
            alias.ItemMasters.Add(item);

            _db.ItemMetadata.Add(meta);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return new Success();
        }

        /// <summary>
        /// Takes a metadata row id, not an alias id. It removes that single link, then deletes the
        /// alias only when no items remain linked to it.
        /// </summary>
        public async Task<ErrorOr<Success>> RemoveAliasLinkToItemAsync(int metaId)
        {
            const string NOT_FOUND_ALIAS_DESCRIPT = "Could not find item alias.";
            const string NOT_FOUND_ITEM_META_DESCRIPT = "Could not find item metadata.";
            const string NOT_FOUND_ITEM_DESCRIPT = "Could not find item.";

            ItemMetadata? meta = await _db.ItemMetadata
                .FirstOrDefaultAsync(m => m.Id == metaId)
                .ConfigureAwait(false);
            if (meta is null)
            {
                return Error.NotFound(description: NOT_FOUND_ITEM_META_DESCRIPT);
            }

            ItemAlias? alias = await _db.ItemAliases
                .Include(ia => ia.ItemMasters)
                .FirstOrDefaultAsync(a => a.Id == meta.ItemAliasId)
                .ConfigureAwait(false);
            if (alias is null)
            {
                return Error.NotFound(description: NOT_FOUND_ALIAS_DESCRIPT);
            }

            // The owning item is found by searching for the item whose metadata list contains
            // metaId, because the metadata row is not navigated back to its item here.
            ItemMaster? item = await _db.ItemMasters
                .Include(im => im.ItemAliases)
                .Include(im => im.ItemMetadataList)
                .FirstOrDefaultAsync(i => i.ItemMetadataList.Select(m => m.Id).Contains(metaId))
                .ConfigureAwait(false);
            if (item is null)
            {
                return Error.NotFound(description: NOT_FOUND_ITEM_DESCRIPT);
            }

            // Both the navigation link and the metadata row are removed, undoing both sides that
            // the linking methods set.
            item.ItemAliases.Remove(alias);
            item.ItemMetadataList.Remove(meta);
            _db.ItemMetadata.Remove(meta);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // This check runs after the first save. An alias that was linked to a single item is
            // deleted here with its last link, while an alias still linked to another item is
            // kept.
            if (alias.ItemMasters.Count == 0)
            {
                _db.ItemAliases.Remove(alias);
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }

            return new Success();
        }

        /// <summary>
        /// Removes every metadata row that refers to the alias and then the alias itself, all in
        /// one final save. If any row's owning item cannot be found, it returns NotFound before
        /// saving, so no database change is written.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAsync(int aliasId)
        {
            const string NOT_FOUND_ALIAS_DESCRIPT = "Could not find item alias.";
            const string NOT_FOUND_ITEM_DESCRIPT = "Failed to retrieve item associated with alias.";

            ItemAlias? alias = await _db.ItemAliases
                .FirstOrDefaultAsync(a => a.Id == aliasId)
                .ConfigureAwait(false);
            if (alias == null)
            {
                return Error.NotFound(description: NOT_FOUND_ALIAS_DESCRIPT);
            }

            List<ItemMetadata> metaList = await _db.ItemMetadata
                .Where(m => m.ItemAliasId == aliasId)
                .ToListAsync()
                .ConfigureAwait(false);

            foreach (var meta in metaList)
            {
                // This runs one item query per metadata row; an alias with five links issues five
                // lookups.
                ItemMaster? item = await _db.ItemMasters
                        .Include(im => im.ItemMetadataList)
                        .FirstOrDefaultAsync(i => i.ItemMetadataList.Select(m => m.Id).Contains(meta.Id))
                        .ConfigureAwait(false);
                if (item == null)
                {
                    return Error.NotFound(description: NOT_FOUND_ITEM_DESCRIPT);
                }

                item.ItemMetadataList.Remove(meta);
                _db.ItemMetadata.Remove(meta);
            }

            // The alias is removed in the same save as its metadata rows, so no metadata row is
            // left pointing at a deleted alias.
            _db.ItemAliases.Remove(alias);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return new Success();
        }
    }
}
