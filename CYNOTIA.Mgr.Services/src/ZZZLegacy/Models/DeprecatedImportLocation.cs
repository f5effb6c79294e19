/*
 * Holds one imported location row and is marked obsolete. Every value-type field is nullable and
 * every string starts null, so a column missing from the import can stay unset rather than take a
 * default.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class DeprecatedImportLocation
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public LocationType? LocationType { get; set; }
    public string Zone { get; set; }
    public int? PickSequence { get; set; }
    public int? AllocationSequence { get; set; }
    public int? PutawaySequence { get; set; }
    public bool? MultipleItems { get; set; }
    /// <summary>
    /// Unlike the other flags, PickLast starts as false rather than null, so an unset value reads
    /// as false unless null is assigned.
    /// </summary>
    public bool? PickLast { get; set; } = false;
    public bool? EnableReplenish { get; set; }
    public string PutawayZone { get; set; }
    public string AreaName { get; set; }
    public LocationSize? LocationSize { get; set; }
    public string Group { get; set; }
    /// <summary>
    /// Aisle, Row, Bay, Tier and Slot are independent optional integers; nothing here checks them
    /// against each other or against Name.
    /// </summary>
    public int? Aisle { get; set; }
    public int? Row { get; set; }
    public int? Bay { get; set; }
    public int? Tier { get; set; }
    public int? Slot { get; set; }
    public string CustomField1 { get; set; }
    public string CustomField2 { get; set; }
    public string CustomField3 { get; set; }
    public string CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
