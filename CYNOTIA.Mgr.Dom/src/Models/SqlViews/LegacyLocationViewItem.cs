/*
 * Carries one legacy location row as a plain get/set shape with no logic. The row holds names,
 * type and size enums, zone and putaway-zone strings, and pick, allocation and putaway sequences.
 * It also holds area, group and assigned cells, custom fields, grid coordinates, and cycle-count
 * and stock summaries.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

public class LegacyLocationViewItem
{
    public int Id { get; set; }
    /// <summary>
    /// Name
    /// </summary>
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
    public LocationType LocationType { get; set; }
    /// <summary>
    /// Comma delimited alphabetized unique list of zones associated with the location
    /// </summary>
    public string? Zone { get; set; }
    public int PickSequence { get; set; }
    public int AllocationSequence { get; set; }
    public int PutawaySequence { get; set; }
    public bool MultipleItems { get; set; }
    public bool PickLast { get; set; }
    /// <summary>
    /// either the home location (.HomeLocationItems) Putaway Zone or location (.Locations) default Putaway Zone 
    /// </summary>
    public string? PutawayZone { get; set; }
    public string? AreaName { get; set; }
    public LocationSize LocationSize { get; set; }
    // 1.4.06
    public string? Group { get; set; }
    public string? AssignedCells { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    /// <summary>
    /// Unlike CustomField1 through CustomField4, this field is a nullable DateTime.
    /// </summary>
    public DateTime? CustomField5 { get; set; }
    public DateTime? LastCycleCountDateTime { get; set; }
    /// <summary>
    /// Aisle through Slot are non-nullable here, unlike the nullable coordinates in the inventory
    /// rows, so each location row carries all five.
    /// </summary>
    public int Aisle { get; set; }
    public int Row { get; set; }
    public int Bay { get; set; }
    public int Tier { get; set; }
    public int Slot { get; set; }
    public string? CountedBy { get; set; }
    public int TotalCycleCountTasks { get; set; }
    /// <summary>
    /// Totals supplied by the source; nothing here recomputes them from item rows.
    /// </summary>
    public int UniqueItemCount { get; set; }
    public int TotalQtyOnHand { get; set; }
}
