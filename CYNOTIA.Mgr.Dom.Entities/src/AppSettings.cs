/*
 * Keyed record of application-wide settings. It covers validation regexes for cart, lot, item,
 * location and date strings, unit and location-layout choices, replenishment and fulfillment
 * modes, device limits, and optional default fulfillable-order and work-order processes. The
 * constructor seeds defaults for only some of these; every member it skips keeps its type default
 * of false, zero or null. Many members are marked Obsolete.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AppSettings : KeyedBaseEntity
{
    public AppSettings()
    {
        // A version 7 Guid embeds a timestamp, so Uids created later sort roughly after earlier
        // ones.
        Uid = Guid.CreateVersion7();
        ReportPageSize = 15;
        // The value must be exactly CART followed by two digits, so CART07 passes while CART7 and
        // CART123 fail.
        CartRegex = "^CART\\d\\d$";
        // Only digits are allowed, at least one: 12345 passes and A123 fails.
        LotRegex = "^\\d+$";
        // Items, and locations below, must be one or more non-whitespace characters, so any value
        // containing a space fails.
        ItemRegex = "^\\S+$";
        LocationRegex = "^\\S+$";
        // Expects a two-digit month 01-12, a two-digit day 01-31 and a two-digit year. Each
        // separator is checked on its own against dash, space, slash or dot, so 03/15/24 and
        // 03-15.24 pass but 13/01/24 fails.
        DateRegex = "^(0[1-9]|1[012])[- /.](0[1-9]|[12][0-9]|3[01])[- /.]\\d\\d$";
        AutoApplyCycleCounts = false;
        // This obsolete range is still seeded, with a value of 2.
        OrderManagementDateRange = 2;
        LocationConfiguration = LocationConfiguration.Row_Bay_Tier_Slot;
        // The default client separator is a dash character.
        ClientDeliminator = '-';
        OldPoApproval = true;
        DefaultWeightUom = WeightUom.Kilogram;
        // The bundle expansion depth is seeded to 8.
        MaxBundleExpansionDepth = 8;
        FulfillmentScanSyncMode = FulfillmentScanSyncMode.Batched;
    }

    public Guid Uid { get; set; }

    /// <summary>
    ///     Will be removed in favor of a more comprehensive workflow management solution.
    ///     <br />
    ///     It was intended to make CYNOTIA more compliant with CFR 21 Part 11, but this is too small a solution to be
    ///     useful.
    ///     <br />
    ///     Users have "supervisor_override" permissions instead.
    /// </summary>
    [Obsolete]
    public bool ForceDifferentVerifyUser { get; set; }

    public int ReportPageSize { get; set; }

    [Obsolete]
    public int OrderManagementDateRange { get; set; }
    public bool CreateShippingLPN { get; set; }
    public bool AutoApplyCycleCounts { get; set; }

    [Obsolete]
    public AllocationTriggers DefaultAllocationTriggers { get; set; }

    [Obsolete]
    public AllocationMethod AllocationMethod { get; set; }

    public bool TrackInventory { get; set; }
    public bool ReportInventoryQuantities { get; set; }
    public bool StoreInventoryRecords { get; set; }
    public bool ShortLinesToNewPickTicket { get; set; }

    public string CartRegex { get; set; }
    public string LotRegex { get; set; }
    public string ItemRegex { get; set; }
    public string LocationRegex { get; set; }
    public string DateRegex { get; set; }
    /// <summary>
    /// The constructor gives TimeZone no default, so it stays null until assigned even though its
    /// type is non-nullable.
    /// </summary>
    public string TimeZone { get; set; }

    [Obsolete] public bool AutoSetUnknowsToHold { get; set; }

    [Obsolete] public bool ReAllocateUnknowns { get; set; }

    [Obsolete] public bool RecordLotSerialAtPick { get; set; }

    [Obsolete] public bool RecordLotSerialAtPack { get; set; }

    [Obsolete] public bool RecordLotSerialAtReceive { get; set; }

    [Obsolete] public bool MultipleUOM { get; set; }

    [Obsolete] public LocationType AllocationLocationType { get; set; }

    [Obsolete] public bool UseLocationTypeForAllocation { get; set; }

    [Obsolete] public bool AutoAllocateOnBatch { get; set; }
    public bool EnableItemRegex { get; set; }

    [Obsolete] public PickDisplayMethod PickDisplayMethod { get; set; }

    [Obsolete] public bool EnableAutomaticReplenishmentTasks { get; set; }

    [Obsolete] public bool PackOneAutoPrint { get; set; }

    [Obsolete] public bool SpeedPickAutoPrint { get; set; }

    [Obsolete] public bool VerifyAutoPrint { get; set; }

    [Obsolete] public bool PackingAutoPrint { get; set; }

    [Obsolete] public PackingAutoPrint PackingAutoPrintTrigger { get; set; }


    /// <summary>
    ///     Indicates whether Row-Bay-Tier-Slot or Row-Column combination should
    ///     be followed for location selection.
    /// </summary>
    public LocationConfiguration LocationConfiguration { get; set; }

    /// <summary>
    ///     Show only valid scaners for selection when creating a batch.
    /// </summary>
    public bool BatchDeviceFilter { get; set; }

    [Obsolete] public bool BatchAllocateOnDropdown { get; set; }

    [Obsolete] public bool BatchAllocateSearchForDropdown { get; set; }

    [Obsolete] public bool OldPoApproval { get; set; }

    /// <summary>
    ///     If this is set to true it will disable certain area settings on order
    ///     management and disable some navigation links in menu section.
    /// </summary>
    public bool CustomerPortal { get; set; }

    /// <summary>
    /// The constructor seeds this to a dash.
    /// </summary>
    public char ClientDeliminator { get; set; }

    [Obsolete] public bool MixedLots { get; set; }
    public bool BatchFastestPath { get; set; }

    [Obsolete] public bool ShippingEnabled { get; set; }

    public SystemUnitSystem SystemUnitSystem { get; set; }
    public WeightUom DefaultWeightUom { get; set; }
    public bool TrackLotInventory { get; set; }
    public bool DefaultLotExpirationToCreatedDate { get; set; }
    [Obsolete] public TabletAppType PerformCycleCountsFrom { get; set; }

    [Obsolete] public TabletAppType PerformOrderOperationsFrom { get; set; }

    public ReplenInventoryNeedCalculationType ReplenInventoryNeedCalculationType { get; set; }
    public ReplenBackstockDepletionStrategy ReplenBackstockDepletionStrategy { get; set; }
    /// <summary>
    /// HasDeviceLimit defaults to false and DeviceLimit to 0. Neither is seeded by the constructor.
    /// </summary>
    public bool HasDeviceLimit { get; set; }
    public int DeviceLimit { get; set; }
    public int MaxBundleExpansionDepth { get; set; }
    /// <summary>
    /// Both default-process references are optional; each Id and its navigation stay null until
    /// set.
    /// </summary>
    public Guid? DefaultFulfillableOrderProcessId { get; set; }
    public FulfillableOrderProcess? DefaultFulfillableOrderProcess { get; set; }
    public Guid? DefaultWorkOrderProcessId { get; set; }
    public WorkOrderProcess? DefaultWorkOrderProcess { get; set; }
    public FulfillmentScanSyncMode FulfillmentScanSyncMode { get; set; }
}
