/*
 * Flat read model for one storage location: its coordinates and size, zone and facility lookups,
 * pick, allocation and putaway ordering, assigned cells, inventory and cycle-count summaries, and
 * custom fields; it holds values only and computes nothing.
 */
using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    public class LocationsView
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
        public LocationType LocType { get; set; }
        public string? Group { get; set; }
        /// <summary>
        /// Aisle, Row, Bay, Tier and Slot are non-nullable, so every row carries a number for each
        /// of them.
        /// </summary>
        public int Aisle { get; set; }
        public int Row { get; set; }
        public int Bay { get; set; }
        public int Tier { get; set; }
        public int Slot { get; set; }
        public LocationSize LocationSize { get; set; }

        // lookups
        public int? ZoneId { get; set; }
        public string? ZoneName { get; set; }
        public int? PutawayZoneId { get; set; }
        public string? PutawayZoneName { get; set; }
        public Guid? FacilityId { get; set; }
        public string? FacilityName { get; set; }

        // pick/allocation sequencing
        public int PickSequence { get; set; }
        public int AllocationSequence { get; set; }
        public int PutawaySequence { get; set; }
        public bool MultipleItems { get; set; }
        public bool PickLast { get; set; }

        // cell pick assignments - populated from CellLocation
        public string? AssignedCells { get; set; } // comma separated list of cell names assigned to this location

        // Inventory summary - populated by correlated subqueries
        public int UniqueItemCount { get; set; }
        public int TotalQtyOnHand { get; set; }
        public int AllocatedQty { get; set; }
        public int UnallocatedQty { get; set; }
        public decimal TotalInventoryValue { get; set; }
        public DateTime? LastInventoryDateTime { get; set; }

        // Cycle count summary
        public DateTime? LastCycleCountDateTime { get; set; }
        public string? CountedBy { get; set; }
        public int TotalCycleCountTasks { get; set; }

        // custom fields
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
    }
}
