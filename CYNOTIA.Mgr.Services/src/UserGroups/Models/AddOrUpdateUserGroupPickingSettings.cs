/*
 * Picking flags for a user-group request, plus one list of location types for pick-location
 * overrides. Every bool starts false, and the list starts empty rather than null.
 */
namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the picking-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupPickingSettings
{
    public bool EnablePickingApp { get; set; }
    public bool AllowOrderSelection { get; set; }
    public bool AutoAssignByCartType { get; set; }
    public bool AutoNextAssignment { get; set; }
    public bool AllowAssignmentSkipping { get; set; }
    public bool LockToCart { get; set; }
    public bool ForceShowOrderNotes { get; set; }
    public bool ShowOrderLineNotes { get; set; }
    public bool RequireLocationScan { get; set; }
    public bool RequireItemScan { get; set; }
    public bool RequireQuantityVerify { get; set; }
    public bool RequireScanEach { get; set; }
    public bool RequireCompartmentScan { get; set; }
    public bool AllowCompartmentTap { get; set; }
    public bool AllowLotSelection { get; set; }
    public bool AllowLotAssignmentAtPick { get; set; }
    /// <summary>
    /// Only this flag and the list below deal with overrides. The list is kept even when this flag
    /// is false.
    /// </summary>
    public bool AllowPickLocationOverride { get; set; }
    /// <summary>
    /// The initializer runs for every new instance, so the list is empty, not null, unless a caller
    /// assigns null. The partly qualified Dom.Entities.Enums resolves through the enclosing
    /// CYNOTIA.Mgr namespace, so this file needs no using.
    /// </summary>
    public List<Dom.Entities.Enums.LocationType> PickLocationOverrideLocationTypes { get; set; } = new();
    public bool AllowPicksFromReplenLocations { get; set; }
    public bool EnablePicksBeforePuts { get; set; }
    public bool DisableShortPicking { get; set; }
}
