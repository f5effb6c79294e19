/*
 * Exposes the warehouse manager's tables and SQL views to Entity Framework Core as DbSet
 * properties on one context, from allocation and AMR data through orders, picking, shipping, bills
 * of materials and vendors. The context defines no mapping itself: OnModelCreating pulls every
 * entity configuration class from this assembly, and ConfigureConventions sets one model-wide
 * conversion for Weight values. Database provider and connection come from the injected options,
 * so the hosting code that registers ManagerContext decides which database is used and how long
 * each instance lives.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Converters;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Dom.Entities.Vendors;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom;

/// <summary>
/// The options are typed to ManagerContext so dependency injection hands this context its own
/// provider and connection settings, kept apart from any other DbContext registered in the same
/// container; the primary-constructor parameter is only forwarded to the DbContext base and kept
/// nowhere else.
/// </summary>
public class ManagerContext(DbContextOptions<ManagerContext> options) :
    DbContext(options)
{
    /// <summary>
    /// Each public DbSet property with a getter and setter is found by EF Core when the model is
    /// built, and makes its element type an entity. DbContext fills these properties itself when an
    /// instance is constructed, so callers can use any set straight away. Adding a property here is
    /// not enough to map a table: keys, column names and relations still come from the
    /// configuration classes applied in OnModelCreating.
    /// </summary>
    public DbSet<AllocationProcess> AllocationProcesses { get; set; }
    public DbSet<AllocationZonePreference> AllocationZonePreferences { get; set; }
    public DbSet<Amr> Amrs { get; set; }
    public DbSet<AmrTask> AmrTasks { get; set; }
    public DbSet<AmrTaskBlock> AmrTaskBlocks { get; set; }
    public DbSet<AmrWaypoint> AmrWaypoints { get; set; }
    /// <summary>
    /// The set property is named AppSettings, the same as its entity type, so inside this class the
    /// bare name AppSettings refers to the property and the type has to be written out where both
    /// are in scope.
    /// </summary>
    public DbSet<AppSettings> AppSettings { get; set; }
    public DbSet<Facility> Facilities { get; set; }
    public DbSet<UserFacility> UserFacilities { get; set; }
    public DbSet<AutomationDevice> AutomationDevices { get; set; }
    public DbSet<CartCompartment> CartCompartments { get; set; }
    public DbSet<Cart> Carts { get; set; }
    public DbSet<CartType> CartTypes { get; set; }
    public DbSet<Conveyor> Conveyors { get; set; }
    public DbSet<CycleCountPerformed> CycleCountsPerformed { get; set; }
    public DbSet<CycleCountTask> CycleCountTasks { get; set; }
    public DbSet<Device> Devices { get; set; }
    public DbSet<Document> Documents { get; set; }
    public DbSet<ExternalLink> ExternalLinks { get; set; }
    public DbSet<HostMessage> HostMessages { get; set; }
    public DbSet<HostTrigger> HostTriggers { get; set; }
    public DbSet<IntegrationDefinition> IntegrationDefinitions { get; set; }
    public DbSet<IntegrationAppConnection> IntegrationAppConnections { get; set; }
    public DbSet<IntegrationDataConnection> IntegrationDataConnections { get; set; }
    public DbSet<IntegrationFlow> IntegrationFlows { get; set; }
    public DbSet<IntegrationStatus> IntegrationStatuses { get; set; }
    public DbSet<Inventory> Inventories { get; set; }
    public DbSet<ItemAlias> ItemAliases { get; set; }
    public DbSet<ItemMaster> ItemMasters { get; set; }
    public DbSet<ItemMasterPricingInfo> ItemMasterPricingInfos { get; set; }
    public DbSet<ItemMasterStats> ItemMasterStats { get; set; }
    public DbSet<Location> Locations { get; set; }
    public DbSet<Lot> Lots { get; set; }
    public DbSet<Serial> Serials { get; set; }
    /// <summary>
    /// Lpn has its own set, and separate sets are exposed for the tote, cart, compartment, pallet
    /// and parcel variants below it. Whether these share one table or use several is decided by the
    /// configuration classes, not by this list, so check those before querying one set in place of
    /// another.
    /// </summary>
    public DbSet<Lpn> Lpns { get; set; }
    public DbSet<ToteLpn> ToteLpns { get; set; }
    public DbSet<CartLpn> CartLpns { get; set; }
    public DbSet<CompartmentLpn> CompartmentLpns { get; set; }
    public DbSet<PalletLpn> PalletLpns { get; set; }
    public DbSet<ParcelLpn> ParcelLpns { get; set; }
    public DbSet<PickTicketConsolidationLineShort> PickTicketConsolidationLineShorts { get; set; }
    public DbSet<PickTicketConsolidationLineShortPerformed> PickTicketConsolidationLineShortsPerformed { get; set; }
    public DbSet<PoDetail> PoDetails { get; set; }
    public DbSet<PoDetailReceipt> PoDetailReceipts { get; set; }
    public DbSet<PoHeader> PoHeaders { get; set; }
    public DbSet<PrintAgent> PrintAgents { get; set; }
    public DbSet<PrinterPurpose> PrinterPurposes { get; set; }
    public DbSet<PrinterNew> PrintersNew { get; set; }
    public DbSet<PrintJob> PrintJobs { get; set; }
    public DbSet<PrintStationNew> PrintStationsNew { get; set; }
    public DbSet<ReplenishmentTask> ReplenishmentTasks { get; set; }
    public DbSet<ShippingCarrierAccount> ShippingCarrierAccounts { get; set; }
    public DbSet<ShippingCarrierServiceMapping> ShippingCarrierServiceMappings { get; set; }
    public DbSet<ShippingLabel> ShippingLabels { get; set; }
    public DbSet<ShippingPackage> ShippingPackages { get; set; }
    public DbSet<ShippingPackageItem> ShippingPackageItems { get; set; }
    public DbSet<ShippingPackageTemplate> ShippingPackageTemplates { get; set; }
    public DbSet<User> Users { get; set; }
    public DbSet<UserGroup> UserGroups { get; set; }
    public DbSet<UserZone> UserZones { get; set; }
    public DbSet<WorkQueueTask> WorkQueueTasks { get; set; }
    public DbSet<Zone> Zones { get; set; }
    public DbSet<ZoneCategory> ZoneCategories { get; set; }
    public DbSet<CustomFieldLabel> CustomFieldLabels { get; set; }
    public DbSet<ColorConfig> ColorConfigs { get; set; }
    /// <summary>
    /// Here too the property takes the exact name of its entity type, ItemMetadata, as with
    /// AppSettings above.
    /// </summary>
    public DbSet<ItemMetadata> ItemMetadata { get; set; }
    public DbSet<Putaway> Putaways { get; set; }
    public DbSet<KitHeader> Kits { get; set; }
    public DbSet<KitItem> KitItems { get; set; }
    public DbSet<ReasonCode> ReasonCodes { get; set; }
    public DbSet<Client> Clients { get; set; }
    public DbSet<CellPickCell> CellPickCells { get; set; }
    public DbSet<CellPickGroup> CellPickGroups { get; set; }
    public DbSet<AreaMapping> AreaMappings { get; set; }
    public DbSet<AreaZoneMapping> AreaZoneMappings { get; set; }
    public DbSet<LocationTransitionSnapshot> LocationTransitionSnapshots { get; set; }
    public DbSet<OrderManagementTransitionAttempt> OrderManagementTransitionAttempts { get; set; }

    /// <summary>
    /// Orders sits next to separate sets for sales, transfer and work orders, and OrderLines next
    /// to item and custom lines. As with the LPN sets, the configuration classes decide how these
    /// relate in the database.
    /// </summary>
    public DbSet<Order> Orders { get; set; }
    public DbSet<SalesOrder> SalesOrders { get; set; }
    public DbSet<TransferOrder> TransferOrders { get; set; }
    public DbSet<WorkOrder> WorkOrders { get; set; }
    public DbSet<OrderLine> OrderLines { get; set; }
    public DbSet<ItemOrderLine> ItemOrderLines { get; set; }
    public DbSet<CustomOrderLine> CustomOrderLines { get; set; }
    public DbSet<ItemOrderLineWorkOrderLink> ItemOrderLineWorkOrderLinks { get; set; }
    public DbSet<PickTicket> PickTickets { get; set; }
    public DbSet<PickTicketLine> PickTicketLines { get; set; }
    public DbSet<PickTicketBatch> PickTicketBatches { get; set; }
    public DbSet<Pick> Picks { get; set; }
    public DbSet<PickTicketLineShort> PickTicketLineShorts { get; set; }
    public DbSet<PickTicketLineShortPerformed> PickTicketLineShortsPerformed { get; set; }
    public DbSet<OrderFulfillment> OrderFulfillments { get; set; }
    public DbSet<Pack> Packs { get; set; }
    public DbSet<ShipmentDetails> ShipmentDetails { get; set; }
    public DbSet<ShippingAddress> ShippingAddresses { get; set; }
    public DbSet<AssemblyConsumption> AssemblyConsumptions { get; set; }
    public DbSet<AssemblyProduction> AssemblyProductions { get; set; }
    public DbSet<ProductionRun> ProductionRuns { get; set; }
    public DbSet<ProductionRunLine> ProductionRunLines { get; set; }
    public DbSet<WorkStation> WorkStations { get; set; }
    public DbSet<AssemblyWorkStation> AssemblyWorkStations { get; set; }
    public DbSet<PackingWorkStation> PackingWorkStations { get; set; }
    public DbSet<PickTicketConsolidation> PickTicketConsolidations { get; set; }
    public DbSet<FulfillableConsolidation> FulfillableConsolidations { get; set; }
    public DbSet<AssemblyConsolidation> AssemblyConsolidations { get; set; }
    public DbSet<PickTicketConsolidationLine> PickTicketConsolidationLines { get; set; }
    public DbSet<FulfillableConsolidationLine> FulfillableConsolidationLines { get; set; }
    public DbSet<AssemblyConsolidationLine> AssemblyConsolidationLines { get; set; }
    public DbSet<OrderProcess> OrderProcesses { get; set; }
    public DbSet<FulfillableOrderProcess> FulfillableOrderProcesses { get; set; }
    public DbSet<WorkOrderProcess> WorkOrderProcesses { get; set; }
    public DbSet<OrderProcessToUserGroup> OrderProcessesToUserGroups { get; set; }
    public DbSet<PickingProcessToCart> PickingProcessesToCarts { get; set; }
    public DbSet<PickingProcess> PickingProcesses { get; set; }
    public DbSet<PackingProcess> PackingProcesses { get; set; }
    public DbSet<FulfillmentRoutingProcess> FulfillmentRoutingProcesses { get; set; }
    public DbSet<FulfillmentShortReroutingProcess> FulfillmentShortReroutingProcesses { get; set; }
    public DbSet<FulfillmentRoutingFacilitySelectionStrategy> FulfillmentRoutingFacilitySelectionStrategies { get; set; }
    public DbSet<FulfillmentRoutingFacilityPriority> FulfillmentRoutingFacilityPriorities { get; set; }
    public DbSet<FulfillmentRoutingPlan> FulfillmentRoutingPlans { get; set; }
    public DbSet<FulfillmentRoutingPlanEntry> FulfillmentRoutingPlanEntries { get; set; }
    /// <summary>
    /// Algorithm configuration versions and changes, and execution summaries and traces, come from
    /// the AlgorithmPipeline entity namespace imported at the top of the file, just as ItemBoms and
    /// Vendors bring in the bill-of-materials and vendor sets that follow.
    /// </summary>
    public DbSet<AlgorithmConfigVersion> AlgorithmConfigVersions { get; set; }
    public DbSet<AlgorithmConfigChange> AlgorithmConfigChanges { get; set; }
    public DbSet<AlgorithmExecutionSummary> AlgorithmExecutionSummaries { get; set; }
    public DbSet<AlgorithmExecutionTrace> AlgorithmExecutionTraces { get; set; }
    public DbSet<ItemBom> ItemBoms { get; set; }
    public DbSet<ItemBomVersion> ItemBomVersions { get; set; }
    public DbSet<ItemBomComponent> ItemBomComponents { get; set; }
    public DbSet<ItemBomComponentSubstitute> ItemBomComponentSubstitutes { get; set; }
    public DbSet<Vendor> Vendors { get; set; }
    public DbSet<VendorItem> VendorItems { get; set; }
    public DbSet<VendorItemPriceTier> VendorItemPriceTiers { get; set; }
    public DbSet<LpnActivity> LpnActivities { get; set; }
    public DbSet<Tag> Tags { get; set; }
    public DbSet<OrderTag> OrderTags { get; set; }
    public DbSet<PickTicketTag> PickTicketTags { get; set; }
    public DbSet<OrderFulfillmentTag> OrderFulfillmentTags { get; set; }
    public DbSet<ShippingPackageTag> ShippingPackageTags { get; set; }
    public DbSet<ItemMasterTag> ItemMasterTags { get; set; }
    public DbSet<ZoneTag> ZoneTags { get; set; }

    /// <summary>
    /// These element types come from the Models.SqlViews namespace and are read through the same
    /// DbSet API as tables. Whether each one maps to a database view, and whether it has a key, is
    /// decided by its configuration class; a set without a key can be queried but not tracked or
    /// saved.
    /// </summary>
    public DbSet<DeviceViewItem> DeviceViewItems { get; set; }
    public DbSet<ItemAliasViewItem> ItemAliasViewItems { get; set; }
    public DbSet<UsersView> UsersViewItems { get; set; }
    public DbSet<ItemMastersView> ItemMastersViewItems { get; set; }
    public DbSet<LocationsView> LocationsViewItems { get; set; }
    public DbSet<InventoriesView> InventoriesViewItems { get; set; }
    public DbSet<PoHeadersViewNew> PoHeadersViewNewItems { get; set; }
    public DbSet<PickTicketBatchBuildView> PickTicketBatchBuildViewItems { get; set; }
    public DbSet<PickTicketBatchesView> PickTicketBatchesViewItems { get; set; }
    public DbSet<SalesOrdersView> SalesOrdersViewItems { get; set; }
    public DbSet<PickTicketsView> PickTicketsViewItems { get; set; }
    public DbSet<OrderFulfillmentsView> OrderFulfillmentsViewItems { get; set; }
    public DbSet<OrderLinesView> OrderLinesViewItems { get; set; }
    public DbSet<PickTicketLinesView> PickTicketLinesViewItems { get; set; }
    public DbSet<OrderFulfillmentLinesView> OrderFulfillmentLinesViewItems { get; set; }
    public DbSet<FulfillableConsolidationView> FulfillableConsolidationViewItems { get; set; }

    #region Legacy Views
    /// <summary>
    /// Each legacy view set carries an Obsolete message naming the set that replaces it, so any
    /// code that still reads it gets a compiler warning pointing to the newer view. The attribute
    /// has no effect on EF Core: these sets stay in the model and are mapped like any other.
    /// </summary>
    [Obsolete("Use UsersViewItems")] public DbSet<LegacyUserViewItem> LegacyUserViewItems { get; set; }
    [Obsolete("Use ItemMastersViewItems")] public DbSet<LegacyItemMasterViewItem> LegacyItemMasterViewItems { get; set; }
    [Obsolete("Use LocationsViewItems")] public DbSet<LegacyLocationViewItem> LegacyLocationViewItems { get; set; }
    [Obsolete("Use InventoriesViewItems")] public DbSet<LegacyInventoryViewItem> LegacyInventoryViewItems { get; set; }
    [Obsolete("Use PoHeadersViewNewItems")] public DbSet<LegacyPoHeaderView> LegacyPoHeaderViewItems { get; set; }
    #endregion

    #region Additional

    /// <summary>
    /// These sets are marked Obsolete with no message, so use sites get a warning but no named
    /// replacement. They are still discovered and mapped, so the tables behind them must keep
    /// matching their configuration until the properties are removed.
    /// </summary>
    [Obsolete] public DbSet<Area> Areas { get; set; }
    [Obsolete] public DbSet<UserArea> UserAreas { get; set; }
    [Obsolete] public DbSet<Batch> Batches { get; set; }
    [Obsolete] public DbSet<CycleCount> CycleCounts { get; set; }
    [Obsolete] public DbSet<Group> Groups { get; set; }
    [Obsolete] public DbSet<Page> Pages { get; set; }
    [Obsolete] public DbSet<Queue> QueueRecords { get; set; }
    [Obsolete] public DbSet<Printer> Printers { get; set; }
    [Obsolete] public DbSet<PrintMessage> PrintMessages { get; set; }
    [Obsolete] public DbSet<PrintStation> PrintStations { get; set; }
    [Obsolete] public DbSet<OrderHeader> OrderHeaders { get; set; }
    [Obsolete] public DbSet<OrderDetail> OrderDetails { get; set; }
    [Obsolete] public DbSet<OrderDetailPick> OrderDetailPicks { get; set; }
    [Obsolete] public DbSet<OrderDetailLotSerial> OrderDetailLotSerials { get; set; }
    [Obsolete] public DbSet<ShippingInfo> ShippingInfos { get; set; }
    [Obsolete] public DbSet<ShippingBox> ShippingBoxes { get; set; }
    [Obsolete] public DbSet<ShippingBoxItem> ShippingBoxItems { get; set; }
    [Obsolete] public DbSet<BoxConfig> BoxConfigs { get; set; }
    [Obsolete] public DbSet<HistoryLog> HistoryLogs { get; set; }
    [Obsolete] public DbSet<HistoryLogArchive> HistoryLogArchives { get; set; }

    #region Legacy Views

    /// <summary>
    /// These older view sets are likewise Obsolete with no named replacement, while still mapped
    /// through their configuration classes like the newer views above.
    /// </summary>
    [Obsolete] public DbSet<LegacyBatchView> BatchViewItems { get; set; }
    [Obsolete] public DbSet<LegacyBatchBuildView> BatchBuildViewItems { get; set; }
    [Obsolete] public DbSet<LegacyAllOrderManagerViewItem> AllOrderManagerViewItems { get; set; }
    [Obsolete] public DbSet<LegacyOrderDetailViewItem> OrderDetailViewItems { get; set; }

    #endregion

    #endregion

    /// <summary>
    /// The model is built once per context type and then cached, so this runs on first use rather
    /// than for each instance, and later changes to configuration classes take effect only in a new
    /// process.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Scans the assembly that contains ManagerContext for concrete classes that implement
        // IEntityTypeConfiguration and have a parameterless constructor, then creates and applies
        // each one. Configuration classes kept in any other assembly, such as the shared Cmn
        // project, are not picked up by this call and would have to be applied here explicitly.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(ManagerContext).Assembly);
    }

    /// <summary>
    /// EF Core calls this before OnModelCreating, so what is set here acts as a default for the
    /// whole model. Configuration that a class later applies to a single property, such as its own
    /// HasConversion, takes precedence over it.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Every property of the Weight value-object type on any entity is stored through
        // WeightConverter, so entity configurations need no per-property conversion for weights.
        // Any change to the converter's stored form changes every such column at once and must
        // agree with the data already in the database.
        configurationBuilder.Properties<Weight>().HaveConversion<WeightConverter>();
    }
}
