/*
 * Rolls the database schema back when Entity Framework Core reverts the
 * TweaksForNewOrderManagementStructures migration. It tears down in dependency order: foreign keys
 * first, then indexes, then primary keys, then the columns those objects covered. Only after that
 * does it rename tables and a column back, widen the color columns, and rebuild primary and
 * foreign keys under the old names. The order matters because SQL Server rejects dropping a column
 * still used by an index or constraint, and rejects dropping a primary key that a foreign key
 * still references.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class TweaksForNewOrderManagementStructures : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every foreign key is dropped before any index, key or column, because each one pins
            // the column it sits on and, for some, the primary key it points at.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderAssemblyLines_Devices_DeviceId",
                table: "OrderAssemblyLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLines_Carts_CurrentCartId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLines_Carts_PreviousCartId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLines_Devices_DeviceId",
                table: "OrderFulfillmentLines");

            // ShortId links OrderFulfillmentLines to OrderFulfillmentLineShorts, and the next key
            // links those shorts to PickTicketLines; both must go before ShortId and
            // PickTicketLineId are dropped further down.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLines_OrderFulfillmentLineShorts_ShortId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLineShorts_PickTicketLines_PickTicketLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillments_CartCompartments_CartCompartmentId",
                table: "OrderFulfillments");

            // This key points at PickingProcesses, so it has to be gone before PK_PickingProcesses
            // is dropped and the table renamed; it is re-created at the end against the renamed
            // table.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderProcesses_PickingProcesses_PickingProcessId",
                table: "OrderProcesses");

            // This key runs from PickingProcesses to AllocationProcesses; unlike the others it is
            // not re-created, because its AllocationProcessId column is dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_PickingProcesses_AllocationProcesses_AllocationProcessId",
                table: "PickingProcesses");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketBatches_Carts_CartId",
                table: "PickTicketBatches");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLines_Carts_CurrentCartId",
                table: "PickTicketLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLines_Carts_PreviousCartId",
                table: "PickTicketLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLines_Devices_DeviceId",
                table: "PickTicketLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_CartCompartments_CartCompartmentId",
                table: "PickTickets");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_CartTypes_CartTypeId",
                table: "PickTickets");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_Facilities_FacilityId",
                table: "PickTickets");

            // The BatchId column itself is kept, but its key is dropped here so the column can be
            // renamed; it comes back later as FK_PickTickets_PickTicketBatches_BatchID.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickTicketBatches_BatchId",
                table: "PickTickets");

            // With the one above at 43, this clears both keys that reference PickingProcesses,
            // which is what lets that table's primary key be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickingProcesses_PickingProcessId",
                table: "PickTickets");

            // Both ShipmentDetails address keys reference ShippingAddresses and must be removed
            // before PK_ShippingAddresses can be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_ShipmentDetails_ShippingAddresses_FromAddressId",
                table: "ShipmentDetails");

            migrationBuilder.DropForeignKey(
                name: "FK_ShipmentDetails_ShippingAddresses_ToAddressId",
                table: "ShipmentDetails");

            // These indexes cover columns that are dropped below. IX_PickTickets_BatchId is not
            // among them; it is renamed instead, because BatchId survives.
            migrationBuilder.DropIndex(
                name: "IX_PickTickets_CartCompartmentId",
                table: "PickTickets");

            migrationBuilder.DropIndex(
                name: "IX_PickTickets_CartTypeId",
                table: "PickTickets");

            migrationBuilder.DropIndex(
                name: "IX_PickTickets_FacilityId",
                table: "PickTickets");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketLines_CurrentCartId",
                table: "PickTicketLines");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketLines_DeviceId",
                table: "PickTicketLines");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketLines_PreviousCartId",
                table: "PickTicketLines");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketBatches_CartId",
                table: "PickTicketBatches");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillments_CartCompartmentId",
                table: "OrderFulfillments");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLineShorts_PickTicketLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLines_CurrentCartId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLines_DeviceId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLines_PreviousCartId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLines_ShortId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderAssemblyLines_DeviceId",
                table: "OrderAssemblyLines");

            // This succeeds only because the two ShipmentDetails keys that referenced this primary
            // key were dropped above.
            migrationBuilder.DropPrimaryKey(
                name: "PK_ShippingAddresses",
                table: "ShippingAddresses");

            // The keys from OrderProcesses and PickTickets that referenced this primary key are
            // already gone at this point.
            migrationBuilder.DropPrimaryKey(
                name: "PK_PickingProcesses",
                table: "PickingProcesses");

            // This index must be dropped before AllocationProcessId itself is dropped.
            migrationBuilder.DropIndex(
                name: "IX_PickingProcesses_AllocationProcessId",
                table: "PickingProcesses");

            // Dropping a column discards its data, so values in these columns cannot be recovered
            // by re-applying the migration.
            migrationBuilder.DropColumn(
                name: "CartCompartmentId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "CartTypeId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "FacilityId",
                table: "PickTickets");

            // Sequence on PickTickets, OrderFulfillments and OrderAssemblies, and BatchNumber on
            // PickTicketBatches, are plain columns with no key or index in this method, so they
            // are dropped directly.
            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "CurrentCartId",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "PickTicketLines");

            // No foreign key or index is dropped for FulfillmentShortId in this method, so it can
            // be removed without a preparatory step.
            migrationBuilder.DropColumn(
                name: "FulfillmentShortId",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "PreviousCartId",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "BatchNumber",
                table: "PickTicketBatches");

            migrationBuilder.DropColumn(
                name: "CartId",
                table: "PickTicketBatches");

            migrationBuilder.DropColumn(
                name: "CartCompartmentId",
                table: "OrderFulfillments");

            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "OrderFulfillments");

            migrationBuilder.DropColumn(
                name: "PickTicketLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropColumn(
                name: "CurrentCartId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropColumn(
                name: "PreviousCartId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropColumn(
                name: "ShortId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "OrderAssemblyLines");

            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "OrderAssemblies");

            migrationBuilder.DropColumn(
                name: "AllocationProcessId",
                table: "PickingProcesses");

            // The tables are renamed only after their primary keys are dropped, so the keys can be
            // re-added under the singular constraint names.
            migrationBuilder.RenameTable(
                name: "ShippingAddresses",
                newName: "ShippingAddress");

            migrationBuilder.RenameTable(
                name: "PickingProcesses",
                newName: "PickingProcess");

            // This is a casing-only rename; the foreign key on this column was dropped earlier and
            // is re-added under a name ending in BatchID.
            migrationBuilder.RenameColumn(
                name: "BatchId",
                table: "PickTickets",
                newName: "BatchID");

            // The index itself is kept and only renamed to match the new column casing.
            migrationBuilder.RenameIndex(
                name: "IX_PickTickets_BatchId",
                table: "PickTickets",
                newName: "IX_PickTickets_BatchID");

            // Moving from nvarchar(7) to nvarchar(max) only widens the column, so existing values
            // and nulls survive unchanged.
            migrationBuilder.AlterColumn<string>(
                name: "FgColor",
                table: "PickTicketLines",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(7)",
                oldMaxLength: 7,
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "BgColor",
                table: "PickTicketLines",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(7)",
                oldMaxLength: 7,
                oldNullable: true);

            // Same widening for OrderFulfillmentLines, which has the same FgColor and BgColor pair
            // as PickTicketLines.
            migrationBuilder.AlterColumn<string>(
                name: "FgColor",
                table: "OrderFulfillmentLines",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(7)",
                oldMaxLength: 7,
                oldNullable: true);

            migrationBuilder.AlterColumn<string>(
                name: "BgColor",
                table: "OrderFulfillmentLines",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(7)",
                oldMaxLength: 7,
                oldNullable: true);

            // Both renamed tables get their primary key back on Id; the foreign keys below need
            // these keys to exist first.
            migrationBuilder.AddPrimaryKey(
                name: "PK_ShippingAddress",
                table: "ShippingAddress",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_PickingProcess",
                table: "PickingProcess",
                column: "Id");

            // With no onDelete argument, AddForeignKey uses ReferentialAction.NoAction. Keys to
            // Carts, Devices, CartCompartments, CartTypes, Facilities and AllocationProcesses are
            // not restored, because their columns no longer exist.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderProcesses_PickingProcess_PickingProcessId",
                table: "OrderProcesses",
                column: "PickingProcessId",
                principalTable: "PickingProcess",
                principalColumn: "Id");

            // This key re-links PickTickets to PickTicketBatches through the column renamed to
            // BatchID.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_PickTicketBatches_BatchID",
                table: "PickTickets",
                column: "BatchID",
                principalTable: "PickTicketBatches",
                principalColumn: "Id");

            // Like the OrderProcesses key, this one now targets the singular PickingProcess table.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_PickingProcess_PickingProcessId",
                table: "PickTickets",
                column: "PickingProcessId",
                principalTable: "PickingProcess",
                principalColumn: "Id");

            // ShipmentDetails refers to ShippingAddress twice, once through FromAddressId and once
            // through ToAddressId, so it needs two keys with distinct names.
            migrationBuilder.AddForeignKey(
                name: "FK_ShipmentDetails_ShippingAddress_FromAddressId",
                table: "ShipmentDetails",
                column: "FromAddressId",
                principalTable: "ShippingAddress",
                principalColumn: "Id");

            // This key requires PK_ShippingAddress, so it must follow the AddPrimaryKey call
            // above.
            migrationBuilder.AddForeignKey(
                name: "FK_ShipmentDetails_ShippingAddress_ToAddressId",
                table: "ShipmentDetails",
                column: "ToAddressId",
                principalTable: "ShippingAddress",
                principalColumn: "Id");
        }
    }
}
