/*
 * Defines the central item record: identifiers, description, physical dimensions and cost, and
 * flags for lot, serial and production-date tracking. It also holds make/buy and BOM settings,
 * stock thresholds at pickface, cell and facility level, and optional links to pricing, stats,
 * client, locations and zones. Its collections connect the item to order lines, pick tickets,
 * inventory, purchase-order details, aliases, tags, BOMs and vendor items. The constructor gives
 * each new item a time-ordered Uid and a UTC creation time, makes every collection an empty
 * non-null instance, and sets StandardYield to 1.0.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Dom.Entities.Vendors;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemMaster : KeyedBaseEntity
{
   /// <summary>
   /// Length limits that import models check (ImportPoLine named them on a type "Item"); the
   /// columns themselves are not limited in the model. 100 as the item number of the history log.
   /// </summary>
   public const int MaxLengthItemNumber = 100;
   /// <summary>
   /// Import models check item descriptions against this limit; the ItemDescription column is not
   /// limited here.
   /// </summary>
   public const int MaxLengthDescription = 250;

   public ItemMaster()
   {
      // Version 7 GUIDs embed the creation time in milliseconds, so Uids of newer items generally
      // sort after older ones.
      Uid = Guid.CreateVersion7();
      ItemNumber = string.Empty;
      OrderLines = new List<ItemOrderLine>();
      PickTicketLines = new List<PickTicketLine>();
      ConsolidationLines = new List<Abstract.PickTicketConsolidationLine>();
      // The HashSet-backed collections ignore an Add of an element the set already holds as equal.
      // The List-backed ones accept duplicates.
      ItemMetadataList = new HashSet<ItemMetadata>();
      Inventories = new HashSet<Inventory>();
      PoDetails = new HashSet<PoDetail>();
      DedicatedLocations = new HashSet<Location>();
      ItemAliases = new HashSet<ItemAlias>();
      CreateDateTime = DateTime.UtcNow;
      Tags = new List<Tag>();
      // Gives new items a yield of 1.0, a one-to-one ratio. The property is nullable, so it can
      // still be cleared to null later.
      StandardYield = 1.0m;

      ItemBoms = new List<ItemBom>();
      ItemBomComponents = new List<ItemBomComponent>();
      ItemBomComponentSubstitutes = new List<ItemBomComponentSubstitute>();
      VendorItems = new List<VendorItem>();
      OrderDetails = new HashSet<OrderDetail>();
   }

   public Guid Uid { get; set; }

   public string ItemNumber { get; set; }
   public string? MasterItemNumber { get; set; }
   public string? ClientItemNumber { get; set; }
   public string? ItemDescription { get; set; }
   public ItemCreatedSource CreatedSource { get; set; }
   public string? Category { get; set; }
   public string? SubCategory { get; set; }
   /// <summary>
   /// Weight, cube, dimensions, cost and value all default to 0 until assigned. No relation between
   /// them, such as cube equalling length times width times height, is enforced here.
   /// </summary>
   public decimal ItemWeight { get; set; }
   public decimal ItemCube { get; set; }
   public decimal Length { get; set; }
   public decimal Width { get; set; }
   public decimal Height { get; set; }
   public decimal UnitCost { get; set; }
   public decimal Value { get; set; }
   /// <summary>
   /// Defaults to 0 when not set.
   /// </summary>
   public int MasterQuantity { get; set; }
   public string? Department { get; set; }
   public string? ImageUrl { get; set; }

   public bool RequireLotNumber { get; set; }
   public bool RequireSerialNumber { get; set; }
   public bool HasAttributes { get; set; }

   public int? ReorderPoint { get; set; }
   /// <summary>
   /// Needs no constructor work; restock is off until enabled explicitly. ReorderPoint can stay
   /// null even when restocking is on.
   /// </summary>
   public bool EnableRestock { get; set; } = false;

   public bool RequireProductionDate { get; set; }

   public FulfillmentType FulfillmentType { get; set; }
   public MakeBuyPolicy MakeBuyPolicy { get; set; }
   public bool IsPhantom { get; set; }
   public decimal? ProductionLeadTimeDays { get; set; }
   /// <summary>
   /// Declared nullable, unlike the other decimals, so a null yield is possible after construction.
   /// </summary>
   public decimal? StandardYield { get; set; }

   /// <summary>
   /// The pickface, cell and facility bounds are plain integers that default to 0. Nothing here
   /// checks that each minimum is below its maximum.
   /// </summary>
   public int PickfaceMinQuantity { get; set; }
   public int PickfaceMaxQuantity { get; set; }
   public int CellMaxQuantity { get; set; }

   /// <summary>
   /// The area-level bounds are marked Obsolete, while the facility-level pair below is not.
   /// </summary>
   [Obsolete]
   public int AreaMinQuantity { get; set; }

   [Obsolete]
   public int AreaMaxQuantity { get; set; }

   public int FacilityMinQuantity { get; set; }
   public int FacilityMaxQuantity { get; set; }
   public int? CaseQuantity { get; set; }
   public bool IsActive { get; set; }
   public string? HTSCode { get; set; }           // Limited to 13 digits
   public string? CountryOfOrigin { get; set; }   // Limited to 2 characters
   public bool IsHazardous { get; set; }
   public string? ExternalId { get; set; }        // Reference to corresponding item in external system
   public bool NonInventoryItem { get; set; }     // Item that does not require tracking inventory (lots/serials/uom/dimensions etc. ignored)

   // Customizable fields for custom flows
   public string? CustomField1 { get; set; }
   public string? CustomField2 { get; set; }
   public string? CustomField3 { get; set; }
   public string? CustomField4 { get; set; }

   public DateTime CreateDateTime { get; set; }

   /// <summary>
   /// Non-nullable and not set in the constructor, so an item that was never picked holds
   /// DateTime.MinValue rather than null.
   /// </summary>
   public DateTime LastPickedDateTime { get; set; }

   /// <summary>
   /// The item keeps PricingInfoId while ItemMasterPricingInfo keeps its own ItemId. These are
   /// separate properties, so linking the two means setting each side.
   /// </summary>
   public int? PricingInfoId { get; set; }
   public ItemMasterPricingInfo? PricingInfo { get; set; }

   /// <summary>
   /// Stats follows the same pattern: StatsId here and ItemMasterStats.ItemId there are independent
   /// values.
   /// </summary>
   public int? StatsId { get; set; }
   public ItemMasterStats? Stats { get; set; }

   public int? ClientId { get; set; }
   public Client? Client { get; set; }

   public int? HomeLocationId { get; set; }
   public Location? HomeLocation { get; set; }

   public int? PreferredPutawayLocationId { get; set; }
   public Location? PreferredPutawayLocation { get; set; }

   public int? PutawayZoneId { get; set; }
   public Zone? PutawayZone { get; set; }

   public int? ReplenishmentZoneId { get; set; }
   public Zone? ReplenishmentZone { get; set; }

   public List<ItemOrderLine> OrderLines { get; set; }
   public List<PickTicketLine> PickTicketLines { get; set; }
   public List<Abstract.PickTicketConsolidationLine> ConsolidationLines { get; set; }
   public ICollection<ItemMetadata> ItemMetadataList { get; set; }
   public ICollection<Inventory> Inventories { get; set; }
   public ICollection<PoDetail> PoDetails { get; set; }
   /// <summary>
   /// Exists apart from the single HomeLocation and PreferredPutawayLocation references. An item
   /// can have both a dedicated set and those single links.
   /// </summary>
   public ICollection<Location> DedicatedLocations { get; set; }
   public ICollection<ItemAlias> ItemAliases { get; set; }
   public List<Tag> Tags { get; set; }

   public List<ItemBom> ItemBoms { get; set; }
   public List<ItemBomComponent> ItemBomComponents { get; set; }
   public List<ItemBomComponentSubstitute> ItemBomComponentSubstitutes { get; set; }
   public List<VendorItem> VendorItems { get; set; }

   [Obsolete]
   public ICollection<OrderDetail> OrderDetails { get; set; }
}
