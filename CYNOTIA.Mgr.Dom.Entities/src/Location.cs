/*
 * Defines a storage location together with its identifiers, picking, allocation and putaway
 * sequences, physical coordinates, custom fields and cycle-count data. It links optionally to a
 * facility, area, zones and a work station, and its collections are the reverse sides of item,
 * order detail, inventory, receipt, waypoint and LPN references. A second class keeps a location's
 * original facility, area, zone and putaway zone for one transition attempt.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Location : KeyedBaseEntity
{
   public Location()
   {
      Uid = Guid.CreateVersion7();
      Name = string.Empty;
      DisplayName = string.Empty;
      // Set to true by default, while MultipleItems is left false. A new location therefore
      // accepts several lots of one item but, unless changed, not several items.
      AllowMultipleLots = true;
      PickCells = new HashSet<CellPickCell>();
      ItemsHomeTo = new HashSet<ItemMaster>();
      DedicatedItems = new HashSet<ItemMaster>();
      ItemsPutawayPreferredFor = new HashSet<ItemMaster>();
      PickOrderDetails = new HashSet<OrderDetail>();
      HomeOrderDetails = new HashSet<OrderDetail>();
      Inventories = new HashSet<Inventory>();
      PoDetailReceipts = new HashSet<PoDetailReceipt>();
      AnchoredAmrWaypoints = new List<AmrWaypoint>();
      Lpns = new List<Abstract.Lpn>();
   }

   public Guid Uid { get; set; }

   public string Name { get; set; }
   public string DisplayName { get; set; }

   /// <summary>
   /// Picking, allocation and putaway each have their own integer sequence, and all default to 0,
   /// so unset locations tie with each other.
   /// </summary>
   public int PickSequence { get; set; }
   public LocationType LocType { get; set; }
   public bool MultipleItems { get; set; }
   public bool AllowMultipleLots { get; set; }
   public CycleCountStatus CycleCountStatus { get; set; }
   public int AllocationSequence { get; set; }
   public int PutawaySequence { get; set; }
   public bool PickLast { get; set; }
   public LocationSize Size { get; set; }
   public string? Group { get; set; }

   /// <summary>
   /// The coordinate parts default to 0 and are not checked for range or uniqueness here.
   /// </summary>
   public int Aisle { get; set; }
   public int Row { get; set; }
   public int Bay { get; set; }
   public int Tier { get; set; }
   public int Slot { get; set; }

   public string? CustomField1 { get; set; }
   public string? CustomField2 { get; set; }
   public string? CustomField3 { get; set; }
   public string? CustomField4 { get; set; }
   /// <summary>
   /// The only custom field typed as a date; the other four are strings.
   /// </summary>
   public DateTime? CustomField5 { get; set; }

   /// <summary>
   /// Non-nullable and not set in the constructor, so it holds DateTime.MinValue until assigned.
   /// </summary>
   public DateTime LastUpdated { get; set; }
   public DateTime? LastCycleCountDateTime { get; set; }

   public Guid? FacilityId { get; set; }
   public Facility? Facility { get; set; }

   public int? AreaId { get; set; }
   public Area? Area { get; set; }

   /// <summary>
   /// ZoneId and PutawayZoneId are separate, so a location can belong to one zone and put away into
   /// another.
   /// </summary>
   public int? ZoneId { get; set; }
   public Zone? Zone { get; set; }

   public int? PutawayZoneId { get; set; }
   public Zone? PutawayZone { get; set; }

   public int? LastCycleCountUserId { get; set; }
   public User? LastCycleCountUser { get; set; }

   public Guid? WorkStationId { get; set; }
   public Abstract.WorkStation? WorkStation { get; set; }

   public ICollection<CellPickCell> PickCells { get; set; }
   /// <summary>
   /// The three ItemMaster collections are held separately, so the same item may appear in more
   /// than one of them.
   /// </summary>
   public ICollection<ItemMaster> ItemsHomeTo { get; set; }
   public ICollection<ItemMaster> DedicatedItems { get; set; }
   public ICollection<ItemMaster> ItemsPutawayPreferredFor { get; set; }
   public ICollection<OrderDetail> PickOrderDetails { get; set; }
   public ICollection<OrderDetail> HomeOrderDetails { get; set; }
   public ICollection<Inventory> Inventories { get; set; }
   public ICollection<PoDetailReceipt> PoDetailReceipts { get; set; }

   public List<AmrWaypoint> AnchoredAmrWaypoints { get; set; }

   public List<Abstract.Lpn> Lpns { get; set; }
}

/// <summary>
/// Captures a location's facility, area, zone and putaway zone values for a single transition
/// attempt, so those links can be compared with or restored from the recorded values.
/// </summary>
[Obsolete("Helper for order management transition, goes away after completion")]
public class LocationTransitionSnapshot : KeyedBaseEntity
{
   public Guid OrderManagementTransitionAttemptId { get; set; }

   public OrderManagementTransitionAttempt Attempt { get; set; }

   public int LocationId { get; set; }

   public Location Location { get; set; }

   /// <summary>
   /// Null here means the location had no area when captured; the same applies to the other
   /// Original fields.
   /// </summary>
   public int? OriginalAreaId { get; set; }

   public int? OriginalZoneId { get; set; }

   public Guid? OriginalFacilityId { get; set; }

   public int? OriginalPutawayZoneId { get; set; }

   public LocationTransitionSnapshot() { }
}
