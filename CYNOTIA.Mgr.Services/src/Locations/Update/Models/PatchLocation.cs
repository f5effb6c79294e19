/*
 * Holds the values a location patch may carry. Unlike the full update requests, it has no grid
 * coordinates, facility or zones.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Locations.Update.Models;

/// <summary>
/// Only the fields named in providedFields and allowed by LocationPatchConfiguration are applied.
/// </summary>
public class PatchLocation
{
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public LocationType LocationType { get; set; }
    public int PickSequence { get; set; }
    public int AllocationSequence { get; set; }
    public int PutawaySequence { get; set; }
    public bool MultipleItems { get; set; }
    /// <summary>
    /// Defaults to false, unlike AddOrUpdateLocationBase, so a listed AllowMultipleLots that is
    /// never set writes false.
    /// </summary>
    public bool AllowMultipleLots { get; set; }
    public bool PickLast { get; set; }
    public LocationSize LocationSize { get; set; }
    public string? Group { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public DateTime? CustomField5 { get; set; }
}
