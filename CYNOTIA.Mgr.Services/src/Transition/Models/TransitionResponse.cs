using ErrorOr;

namespace CYNOTIA.Mgr.Services.Transition.Models;

/// <summary>
/// One suggested bundle, derived by grouping non-master child items of an option set
/// by their code. Components are the non-master members of that code group.
/// </summary>
public class BundleSuggestion
{
    /// <summary>
    /// Number of orders in which this code group appeared.
    /// </summary>
    public int OrderCount { get; set; }

    /// <summary>
    /// When non-null, an existing bundle master with this ItemNumber was found for
    /// the code group. The wizard suppresses the suggestion and shows a "view existing"
    /// note. Null in all other cases.
    /// </summary>
    public string? ExistingBundleItemNumber { get; set; }

    public IReadOnlyList<BundleSuggestionComponent> Components { get; set; } = [];
}

public class BundleSuggestionComponent
{
    /// <summary>
    /// Identifies the child item; ItemNumber and ItemDescription are snapshots taken beside it.
    /// </summary>
    public int ItemMasterId { get; set; }

    /// <summary>
    /// Child item number. Not navigated via the relation; persisted as
    /// BundleComponent.ItemNumber.
    /// </summary>
    public string ItemNumber { get; set; } = string.Empty;

    /// <summary>
    /// Child ItemMasterDescription at scan time. Not navigated via the relation;
    /// copied to BundleComponent.Description on create.
    /// </summary>
    public string ItemDescription { get; set; } = string.Empty;

    /// <summary>
    /// Seeded from Inventory.UnitsPerCase via the existing case-qty lookup path.
    /// Falls back to 1 only if no inventory row found.
    /// </summary>
    public int SuggestedQuantity { get; set; }
}

/// <summary>
/// Operator-confirmed payload to create one bundle master from an accepted suggestion.
/// ItemNumber is NOT supplied by the operator — it is taken from the parent option set's
/// OptionCode at create time, enforcing the lockstep invariant at the application layer.
/// </summary>
public class CreateBundleFromSuggestionRequest
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// One entry per component the operator kept, each with a confirmed quantity.
    /// </summary>
    public IReadOnlyList<BundleComponentQuantity> Components { get; set; } = [];
}

public class BundleComponentQuantity
{
    public int ItemMasterId { get; set; }
    /// <summary>
    /// Starts from SuggestedQuantity but may be changed by the operator before create.
    /// </summary>
    public int Quantity { get; set; }
}

public class KitConversionInput
{
    public string ItemNumber { get; set; } = string.Empty;
    /// <summary>
    /// Components that replace the kit's current bill of materials on conversion.
    /// </summary>
    public List<BomConversionComponentInput> Components { get; set; } = [];

    /// <summary>
    /// Optional per-kit override for how the kit will be built (see <c>MakeBuyPolicy</c>).
    /// Null = use the kit master's own <c>ParentItem.MakeBuyPolicy</c> (default <c>AutoMake</c>).
    /// </summary>
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public CYNOTIA.Mgr.Dom.Entities.Enums.MakeBuyPolicy? MakeBuyPolicy { get; set; }
}

public class OrderProcessListItem
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class SyncResult
{
    public int TotalProcessed { get; set; }
    public int Created { get; set; }
    public int Skipped { get; set; }
    public int Errored { get; set; }
    /// <summary>
    /// Orders removed because they no longer had a matching source record; counted apart from
    /// Errored.
    /// </summary>
    public int OrphanOrdersDeleted { get; set; }
    public List<string> Errors { get; set; } = [];
    public List<FailedOrderSync> FailedOrders { get; set; } = [];
    public List<UnsyncedOrderHeader> UnsyncedOrders { get; set; } = [];
    public List<CreatedAutoBundle> CreatedAutoBundles { get; set; } = [];
    /// <summary>
    /// True when the run only processed headers not yet synced, rather than every header.
    /// </summary>
    public bool UnsyncedOnly { get; set; }
    public string RunId { get; set; } = string.Empty;
    /// <summary>
    /// Both timestamps default to construction time, so a result that is never stamped reports a
    /// zero-length run rather than a null.
    /// </summary>
    public DateTime StartedUtc { get; set; } = DateTime.UtcNow;
    public DateTime CompletedUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Duration is not computed from the timestamps; whoever fills the result must set it, or it
    /// stays zero.
    /// </summary>
    public TimeSpan Duration { get; set; }
}

public class TransitionDashboardData
{
    public CYNOTIA.Mgr.Dom.Entities.OrderManagementTransitionAttempt? CurrentAttempt { get; set; }
    public List<CYNOTIA.Mgr.Dom.Entities.OrderManagementTransitionAttempt> AttemptHistory { get; set; } = [];

    // AppSetting flip state
    public CYNOTIA.Mgr.Dom.Entities.Enums.TabletAppType PerformCycleCountsFrom { get; set; }
    public CYNOTIA.Mgr.Dom.Entities.Enums.TabletAppType PerformOrderOperationsFrom { get; set; }

    // Order Process helpers — the default pointer that onboarding's
    // "Assign Order Process to Users" step writes into User.PickVerifyOrderDetailsProcessId.
    // Always included in the fulfillment combo (and never toggleable) — unchecking it
    // doesn't work because the assign step re-checks it per assigned user.
    public Guid? DefaultFulfillableOrderProcessId { get; set; }

    // Area / Partition stats
    public int TotalAreas { get; set; }
    public int TotalPartitions { get; set; }
    public int PartitionsMappedToFacility { get; set; }
    public int PartitionsMappedToZone { get; set; }
    /// <summary>
    /// Partitions mapped to neither a facility nor a zone.
    /// </summary>
    public int UnmappedPartitions { get; set; }

    // Order header stats
    public int TotalOrderHeaders { get; set; }
    public int OrderHeadersMatchedToSalesOrders { get; set; }
    /// <summary>
    /// Order headers with no matching sales order; the orphan sync works from these.
    /// </summary>
    public int UnsyncedOrderHeaders { get; set; }

    // User stats
    public int TotalUsers { get; set; }
    public int UsersWithMissingAssignments { get; set; }

    // Zone / Facility slice: zones are the row type, facility is editable inline per row.
    public int TotalZones { get; set; }
    public int ZonesWithoutFacility { get; set; }
    public List<CYNOTIA.Mgr.Dom.Entities.Facility> Facilities { get; set; } = [];
    public List<CYNOTIA.Mgr.Dom.Entities.Zone> Zones { get; set; } = [];
    public List<CYNOTIA.Mgr.Dom.Entities.ZoneCategory> ZoneCategories { get; set; } = [];

    // Location facility defaulter: Location.FacilityId is the column run-time code uses.
    public int LocationsWithoutFacility { get; set; }

    // PickTicket facility defaulter: a Traffic "For Import" pick ticket carries
    // WarehouseCode but no facility; it binds to per-tenant Order Process AdjustTransaction
    // rows whose Facility filter is keyed on PickTicketHeader.FacilityId.
    public int PickTicketsWithoutFacility { get; set; }

    // Pre-flight checklist
    public PreflightChecklist Preflight { get; set; } = new();
}

public class PreflightChecklist
{
    public bool CycleCountsFlipped { get; set; }
    public bool AllAreasMapped { get; set; }
    public bool AllZonesMappedToFacility { get; set; }
    public bool AllLocationsHaveFacility { get; set; }
    public bool AllUsersAssigned { get; set; }
    public bool OrphanSyncRecent { get; set; }
    public bool AllPickTicketsHaveFacility { get; set; }

    /// <summary>
    /// True only when every check passes; adding a new check means adding it here too, or go-live
    /// ignores it.
    /// </summary>
    public bool AllPassed => CycleCountsFlipped && AllAreasMapped && AllZonesMappedToFacility
        && AllLocationsHaveFacility && AllUsersAssigned && OrphanSyncRecent && AllPickTicketsHaveFacility;

    /// <summary>
    /// Human-readable reasons for each failed check; kept separately from AllPassed, so the two can
    /// disagree if only one is updated.
    /// </summary>
    public List<string> UnmetConditions { get; set; } = [];
}

public static class TransitionErrors
{
    public static Error UserRequired => Error.Validation("Transition.UserRequired", "User can't be blank.");
    public static Error AppSettingsNotFound => Error.NotFound("Transition.AppSettingsNotFound", "Could not find app settings.");
    public static Error NoCurrentAttempt => Error.NotFound("Transition.NoCurrentAttempt", "No current transition attempt.");
    public static Error NoCurrentAttemptToCancel => Error.NotFound("Transition.NoCurrentAttemptToCancel", "No current transition attempt to cancel.");
    public static Error CurrentAttemptExists => Error.Conflict("Transition.CurrentAttemptExists", "A transition attempt is already in progress. Cancel or complete it before starting a new one.");
    /// <summary>
    /// Blocks a new attempt while a cancelled one is still being cleaned up, separate from the
    /// in-progress conflict.
    /// </summary>
    public static Error CancellationInProgress => Error.Conflict("Transition.CancellationInProgress", "A transition attempt is currently being cancelled. New attempts can't start until cleanup completes.");
    /// <summary>
    /// Cancel and Revert split at go-live: cancel covers attempts not yet live, revert covers live
    /// ones.
    /// </summary>
    public static Error CancelNotValid => Error.Conflict("Transition.CancelNotValid", "Cancel is only valid before go-live. Use Revert to roll back a live transition.");
    /// <summary>
    /// Finalize and cleanup share the same precondition, that the attempt is mid-cancellation.
    /// </summary>
    public static Error FinalizeNotValid => Error.Conflict("Transition.FinalizeNotValid", "Finalize is only valid while the attempt is being cancelled.");
    public static Error CleanupNotValid => Error.Conflict("Transition.CleanupNotValid", "Cancellation cleanup is only valid while the attempt is being cancelled.");
    /// <summary>
    /// The failing condition text becomes the error description, while the code stays the same for
    /// every preflight failure.
    /// </summary>
    public static Error PreflightFailed(string condition) => Error.Validation("Transition.PreflightFailed", condition);
    public static Error AttemptAlreadyLive => Error.Conflict("Transition.AttemptAlreadyLive", "Transition is already live.");
    public static Error RevertNotValid => Error.Conflict("Transition.RevertNotValid", "Revert is only valid when the transition is live.");
    /// <summary>
    /// Reverting needs the go-live time to bound its window, so a live attempt without it can't be
    /// reverted.
    /// </summary>
    public static Error GoLiveTimestampMissing => Error.Conflict("Transition.GoLiveTimestampMissing", "Go-live timestamp is missing; cannot determine revert window.");
}

public class FailedOrderSync
{
    public int OrderHeaderId { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}

public class UnsyncedOrderHeader
{
    public int OrderHeaderId { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
}

public class CreatedAutoBundle
{
    public string ItemNumber { get; set; } = string.Empty;
    public List<CreatedAutoBundleComponent> Components { get; set; } = [];
}

public class CreatedAutoBundleComponent
{
    public string ItemNumber { get; set; } = string.Empty;
    public string ItemDescription { get; set; } = string.Empty;
    /// <summary>
    /// Decimal, while suggested and requested bundle quantities are whole numbers.
    /// </summary>
    public decimal QuantityPerBundle { get; set; }
}

public class ZoneMappingItem
{
    public int ZoneId { get; set; }
    /// <summary>
    /// Non-nullable string with no initializer, so it is null until set.
    /// </summary>
    public string ZoneName { get; set; }
    public Guid? CurrentFacilityId { get; set; }
    /// <summary>
    /// Null when the zone has no facility, matching a null CurrentFacilityId.
    /// </summary>
    public string CurrentFacilityName { get; set; }
    public int LocationCount { get; set; }
    /// <summary>
    /// Per-facility breakdown of the zone's locations; a null FacilityId bucket counts locations
    /// with no facility.
    /// </summary>
    public List<LocationFacilityCount> LocationFacilityCounts { get; set; } = [];
    public int PutawayLocationCount { get; set; }
    /// <summary>
    /// Same breakdown as LocationFacilityCounts, restricted to putaway locations.
    /// </summary>
    public List<LocationFacilityCount> PutawayLocationFacilityCounts { get; set; } = [];
}

public class LocationFacilityCount
{
    public Guid? FacilityId { get; set; }
    public int Count { get; set; }
}

public class ZoneMappingApplyResult
{
    /// <summary>
    /// Updated counts locations moved to the zone's facility; Detached counts those whose facility
    /// link was cleared.
    /// </summary>
    public int LocationsUpdated { get; set; }
    public int LocationsDetached { get; set; }
    public int PutawayLocationsUpdated { get; set; }
    public int PutawayLocationsDetached { get; set; }
}
