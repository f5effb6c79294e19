using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Locations.Models;

/// <summary>
/// Shared fields of location create and update requests. Name and DisplayName start empty; a blank
/// DisplayName is stored as the Name.
/// </summary>
public abstract class AddOrUpdateLocationBase
{
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public LocationType LocationType { get; set; }
    public int PickSequence { get; set; }
    public int AllocationSequence { get; set; }
    public int PutawaySequence { get; set; }
    public bool MultipleItems { get; set; }
    public bool AllowMultipleLots { get; set; } = true;
    public bool PickLast { get; set; }
    public LocationSize LocationSize { get; set; }
    public string? Group { get; set; }
    public int Aisle { get; set; }
    public int Row { get; set; }
    public int Bay { get; set; }
    public int Tier { get; set; }
    public int Slot { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
