using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Picking flags start false. PickLocationOverrideLocationTypes starts as an empty list, which its
/// comment says means bulk and primary locations only, not no locations.
/// </summary>
public class UserGroupPickingSettings : BaseEntity
{
    /// <summary>
    /// Whether picking is enabled for this group.
    /// </summary>
    public bool EnablePickingApp { get; set; }

    /// <summary>
    /// Whether to allow selecting an order in the picking flow.
    /// </summary>
    public bool AllowOrderSelection { get; set; }

    /// <summary>
    /// Whether to assign users to queue for specific picking cart types rather than making those queues powerpick only.
    /// </summary>
    public bool AutoAssignByCartType { get; set; }

    /// <summary>
    /// Whether to automatically start the next available pick.
    /// </summary>
    public bool AutoNextAssignment { get; set; }

    /// <summary>
    /// Whether to allow the user to begin a new pull/tote without first completing their current assignment.
    /// </summary>
    public bool AllowAssignmentSkipping { get; set; }

    /// <summary>
    /// Whether a user is locked to their current cart.
    /// </summary>
    public bool LockToCart { get; set; }

    /// <summary>
    /// Whether to always display and/or require users to confirm the notes for this order.
    /// </summary>
    public bool ForceShowOrderNotes { get; set; }

    /// <summary>
    /// Whether to show notes at the line level.
    /// </summary>
    public bool ShowOrderLineNotes { get; set; }

    /// <summary>
    /// Whether to require scanning the location at pick confirmation.
    /// </summary>
    public bool RequireLocationScan { get; set; }

    /// <summary>
    /// Whether to require scanning item at pick confirmation.
    /// </summary>
    public bool RequireItemScan { get; set; }

    /// <summary>
    /// Whether to require scanning or entering the quantity for each pick.
    /// </summary>
    public bool RequireQuantityVerify { get; set; }

    /// <summary>
    /// Whether a user is required to scan item for each unit when scanning item on pick confirmation.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to require scanning a compartment to begin the pick.
    /// </summary>
    public bool RequireCompartmentScan { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for compartments.
    /// </summary>
    public bool AllowCompartmentTap { get; set; }

    /// <summary>
    /// Whether to permit lot selection when allocations for an item are LOT-specific.
    /// </summary>
    public bool AllowLotSelection { get; set; }

    /// <summary>
    /// Whether to allow user driven LOT assignment at pick when makesoforder allocation is not set
    /// </summary>
    public bool AllowLotAssignmentAtPick { get; set; }

    /// <summary>
    /// Whether to allow the user to override the pick location at pick confirmation.
    /// </summary>
    public bool AllowPickLocationOverride { get; set; }

    /// <summary>
    /// Whether to allow locations marked as 'Replenishment' as picking locations.
    /// </summary>
    public bool AllowPicksFromReplenLocations { get; set; }

    /// <summary>
    /// Whether to allow picking inventory before it has been put away.
    /// </summary>
    public bool EnablePicksBeforePuts { get; set; }

    /// <summary>
    /// Whether to prevent short picking for this user group.
    /// </summary>
    public bool DisableShortPicking { get; set; }

    /// <summary>
    /// Limits the location types that appear as candidates in the pick location override suggestions list.
    /// Each location type appears based on permission.
    /// Empty list means bulk and primary locations only.
    /// </summary>
    public List<LocationType> PickLocationOverrideLocationTypes { get; set; } = [];
}
