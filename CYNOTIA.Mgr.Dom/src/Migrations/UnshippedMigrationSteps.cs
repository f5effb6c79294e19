// The Up steps of the migrations below were not shipped with the code: their files hold only the
// attributes, a Down or an empty class, and the steps cannot be rebuilt from what is here. Each Up
// therefore throws, so applying one of these migrations stops with an error rather than silently
// skipping its schema changes. The model snapshot's BuildModel was not shipped either and throws
// the same way. AddPickingProcessesToCarts and OrderOperationsFlagForAppSettings were shipped as
// their Designer part only, which names no base class; Migration is named here.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <summary>Errors for migration parts that were not shipped with the code.</summary>
internal static class UnshippedMigrationSteps
{
    /// <summary>
    /// Returns the exception rather than throwing it, so each override throws it from its own
    /// expression body, the stack trace starts in that migration's Up, and the message carries the
    /// name passed in.
    /// </summary>
    internal static NotSupportedException Missing(string migration) =>
        new($"The Up step of migration '{migration}' was not shipped with the code, so this migration cannot be applied.");

    /// <summary>
    /// Same pattern for the snapshot: the caller throws what this returns, so the trace points at
    /// BuildModel.
    /// </summary>
    internal static NotSupportedException MissingSnapshot() =>
        new("The model snapshot (ManagerContextModelSnapshot.BuildModel) was not shipped with the code, so the migrations model cannot be built.");
}

partial class ManagerContextModelSnapshot
{
    /// <summary>
    /// Anything that reads the snapshot's model, such as adding or removing a migration, throws
    /// here.
    /// </summary>
    protected override void BuildModel(ModelBuilder modelBuilder) => throw UnshippedMigrationSteps.MissingSnapshot();
}

partial class AddFulfillmentScanSyncMode
{
    /// <summary>
    /// Throws before calling migrationBuilder, so no operation of this migration is queued; nameof
    /// keeps the message in step with a rename of the class.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddFulfillmentScanSyncMode));
}

partial class AddIntegrationDefinitionKeyUniqueIndex
{
    /// <summary>
    /// Applying and scripting both call Up to collect operations, so both stop here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddIntegrationDefinitionKeyUniqueIndex));
}

partial class AddIntegrationProvisioningStatus
{
    /// <summary>
    /// The NotSupportedException names this class, so the failing step is plain in the error.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddIntegrationProvisioningStatus));
}

partial class AddPickingProcessesToCarts : Migration
{
    /// <summary>
    /// Overriding Up needs a base class that declares it; naming Migration in this part gives every
    /// part of the class that base.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddPickingProcessesToCarts));
}

partial class AddUserGroupAssemblySettings
{
    /// <summary>
    /// Forward application fails here with NotSupportedException naming this migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddUserGroupAssemblySettings));
}

partial class AddedAllowMultipleLotsToLocation
{
    /// <summary>
    /// No schema operation of this migration is produced, since Up throws first.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedAllowMultipleLotsToLocation));
}

partial class AddedAmrDefinitions
{
    /// <summary>
    /// Throws on apply; the message carries this class name.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedAmrDefinitions));
}

partial class AddedFulfillmentRoutingPlan
{
    /// <summary>
    /// Migrating forward through this step ends in NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedFulfillmentRoutingPlan));
}

partial class AddedGeneralSearchSettingsToUserGroups
{
    /// <summary>
    /// Up throws at once, queuing nothing on migrationBuilder.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedGeneralSearchSettingsToUserGroups));
}

partial class AddedInitialIntegrationDefinitionStructure
{
    /// <summary>
    /// Generating a SQL script that includes this migration fails here too.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedInitialIntegrationDefinitionStructure));
}

partial class AddedIntegrationFlow
{
    /// <summary>
    /// Throws when applied; the exception names this migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedIntegrationFlow));
}

partial class AddedNeededQtyToReplenTask
{
    /// <summary>
    /// Applying stops here with the exception built by Missing.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AddedNeededQtyToReplenTask));
}

partial class AreaZoneMappingAndLocationSnapshot
{
    /// <summary>
    /// No operations are built for this migration; Up throws instead.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(AreaZoneMappingAndLocationSnapshot));
}

partial class BringBackNewPrintStructures
{
    /// <summary>
    /// Throws on the forward step, naming this class in the message.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(BringBackNewPrintStructures));
}

partial class BroughtBackProcesses
{
    /// <summary>
    /// Forward migration fails here with NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(BroughtBackProcesses));
}

partial class CycleCountUserGroupSettings
{
    /// <summary>
    /// Up throws before any table or column operation is queued.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(CycleCountUserGroupSettings));
}

partial class EntityModelSyncUp
{
    /// <summary>
    /// Applying or scripting past this step throws here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(EntityModelSyncUp));
}

partial class ForgotTempCodeInLastSqlViewUpdate
{
    /// <summary>
    /// Throws as soon as EF Core asks this migration for its operations.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(ForgotTempCodeInLastSqlViewUpdate));
}

partial class FulfillmentShortingAdded
{
    /// <summary>
    /// NotSupportedException naming this migration ends the forward run.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(FulfillmentShortingAdded));
}

partial class InitialFacilityStructure
{
    /// <summary>
    /// Up throws, so no operation of this migration is generated.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(InitialFacilityStructure));
}

partial class InitialMigration
{
    /// <summary>
    /// Throws on apply, with this class name in the message.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(InitialMigration));
}

partial class IntegrationFieldAdditions
{
    /// <summary>
    /// Forward application ends here in NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntegrationFieldAdditions));
}

partial class IntroducedInitialLpnStructure
{
    /// <summary>
    /// Up throws before adding any operation to migrationBuilder.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedInitialLpnStructure));
}

partial class IntroducedNewOrderManagementModels
{
    /// <summary>
    /// Applying this migration throws here, naming the class.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedNewOrderManagementModels));
}

partial class IntroducedPickTicketConsolidationsAndRelatedUpdates
{
    /// <summary>
    /// Scripting or applying this step throws the exception from Missing.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedPickTicketConsolidationsAndRelatedUpdates));
}

partial class IntroducedSerialObject
{
    /// <summary>
    /// Throws before queuing anything; the message names this migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedSerialObject));
}

partial class IntroducedShippingPackageActiveFlag
{
    /// <summary>
    /// Forward application stops here with NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedShippingPackageActiveFlag));
}

partial class IntroducedTagsAndMoreOrderFields
{
    /// <summary>
    /// Up throws at once; no operation is built.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedTagsAndMoreOrderFields));
}

partial class IntroducedZoneFieldsToHistoryLog
{
    /// <summary>
    /// Throws when this migration is applied or scripted.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedZoneFieldsToHistoryLog));
}

partial class IntroducedZoneTagsAndMoreUpdates
{
    /// <summary>
    /// NotSupportedException with this class name ends the run here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(IntroducedZoneTagsAndMoreUpdates));
}

partial class InventoryLpnsAdded
{
    /// <summary>
    /// Up throws before touching migrationBuilder.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(InventoryLpnsAdded));
}

partial class ItemAliasSqlView
{
    /// <summary>
    /// Applying this step throws, naming the migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(ItemAliasSqlView));
}

partial class ItemAliasSqlViewFix
{
    /// <summary>
    /// Throws on the forward step, with nameof giving the class name.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(ItemAliasSqlViewFix));
}

partial class ItemMasterTags
{
    /// <summary>
    /// No operation is queued; Up throws first.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(ItemMasterTags));
}

partial class LoosenedLocationRequirementOnInventory
{
    /// <summary>
    /// Forward application of this migration throws here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(LoosenedLocationRequirementOnInventory));
}

partial class MachineNameOnPrintAgent
{
    /// <summary>
    /// Scripting through this migration stops with NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(MachineNameOnPrintAgent));
}

partial class MoreOrderManagementAdditions
{
    /// <summary>
    /// Up throws; the message names this class.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(MoreOrderManagementAdditions));
}

partial class NewAppSettingMigration
{
    /// <summary>
    /// Applying stops here before any operation is built.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(NewAppSettingMigration));
}

partial class NewCycleCountStructure
{
    /// <summary>
    /// Throws on apply, naming this migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(NewCycleCountStructure));
}

partial class NewExternalLinkStructure
{
    /// <summary>
    /// Forward migration through this step throws NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(NewExternalLinkStructure));
}

partial class NewShippingStuff
{
    /// <summary>
    /// Up throws at once, queuing nothing.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(NewShippingStuff));
}

partial class OldCustomReportDefinitionsRemoved
{
    /// <summary>
    /// Applying or scripting this migration fails here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(OldCustomReportDefinitionsRemoved));
}

partial class OrderManagementTransitionEntities
{
    /// <summary>
    /// Throws before any operation; the message carries this class name.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(OrderManagementTransitionEntities));
}

partial class OrderOperationsFlagForAppSettings : Migration
{
    /// <summary>
    /// As with AddPickingProcessesToCarts, naming Migration here gives the class the base its Up
    /// override needs.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(OrderOperationsFlagForAppSettings));
}

partial class PackOneUserGroupSettings
{
    /// <summary>
    /// Forward application ends here with NotSupportedException.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(PackOneUserGroupSettings));
}

partial class Phase0aAlphaSubstrate
{
    /// <summary>
    /// Up throws before migrationBuilder is used.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(Phase0aAlphaSubstrate));
}

partial class Phase0aAlphaVendorMaster
{
    /// <summary>
    /// Applying this step throws, naming the migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(Phase0aAlphaVendorMaster));
}

partial class Phase0bWorkOrderItemBomSchema
{
    /// <summary>
    /// No operation of this migration is built; Up throws first.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(Phase0bWorkOrderItemBomSchema));
}

partial class PickTicketLineRefactorIncludeConsolidation
{
    /// <summary>
    /// Throws when applied or scripted, naming this class.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(PickTicketLineRefactorIncludeConsolidation));
}

partial class PrintingReArchitecture
{
    /// <summary>
    /// Forward migration through this step stops here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(PrintingReArchitecture));
}

partial class ProductionRunsAndWorkStations
{
    /// <summary>
    /// Up throws at once with the exception from Missing.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(ProductionRunsAndWorkStations));
}

partial class RapidscanDelayAndItemAliasIndex
{
    /// <summary>
    /// Applying this migration ends in NotSupportedException here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(RapidscanDelayAndItemAliasIndex));
}

partial class SpecifyingDecimalPrecisionOnRemainingFields
{
    /// <summary>
    /// Throws before queuing any operation, naming this class.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(SpecifyingDecimalPrecisionOnRemainingFields));
}

partial class UpdatedIntegrationConnectionDefinitions
{
    /// <summary>
    /// Scripting or applying through this step throws here.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(UpdatedIntegrationConnectionDefinitions));
}

partial class UserGroupBulkMoveSettingsAdded
{
    /// <summary>
    /// Forward application stops here; the message names this migration.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder) => throw UnshippedMigrationSteps.Missing(nameof(UserGroupBulkMoveSettingsAdded));
}
