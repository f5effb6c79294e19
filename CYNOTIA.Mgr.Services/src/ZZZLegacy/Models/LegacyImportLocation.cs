/*
 * Import shape for one storage location: names, type and size, pick, allocation and putaway
 * sequence numbers, flags, group, area and zone names, aisle, row, bay, tier and slot coordinates,
 * and custom fields.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("This is used for WMS Fusion and legacy web APIs only.")]
public class LegacyImportLocation
{
    /// <summary>
    /// Name and DisplayName start empty; the other strings stay null, and numbers, flags and enums
    /// keep their type defaults.
    /// </summary>
    public LegacyImportLocation()
    {
        Name = string.Empty;
        DisplayName = string.Empty;
        PickLast = false;
    }

    public string Name { get; set; }
    public string DisplayName { get; set; }
    public LocationType LocationType { get; set; }
    public int PickSequence { get; set; }
    public int AllocationSequence { get; set; }
    public int PutawaySequence { get; set; }
    public bool MultipleItems { get; set; }
    public bool PickLast { get; set; }
    public bool EnableReplenish { get; set; }
    public string Group { get; set; }
    public string Area { get; set; }
    public string Zone { get; set; }
    public string PutawayZone { get; set; }
    public LocationSize LocationSize { get; set; }
    public int Aisle { get; set; }
    public int Row { get; set; }
    public int Bay { get; set; }
    public int Tier { get; set; }
    public int Slot { get; set; }
    public string CustomField1 { get; set; }
    public string CustomField2 { get; set; }
    public string CustomField3 { get; set; }
    public string CustomField4 { get; set; }
    /// <summary>
    /// The fifth custom field is a nullable date, unlike the four string fields.
    /// </summary>
    public DateTime? CustomField5 { get; set; }
}
