/*
 * Moves the ManagerContext database schema forward for picking, cart and fulfillment tracking when
 * EF Core runs this migration's Up. The steps run strictly in order. First it drops the foreign
 * keys into ShippingAddress and PickingProcess, plus the one on the PickTickets batch column.
 * Those two tables then lose their primary keys and are renamed. After that it adds columns,
 * narrows FgColor and BgColor, restores the keys under new names, builds indexes and re-creates
 * every foreign key last. That way each key targets a table and column that already have their
 * final names and a primary key.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260312221555_TweaksForNewOrderManagementStructures")]
    public partial class TweaksForNewOrderManagementStructures : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This constraint targets PickingProcess by its old name. SQL Server will not drop a
            // primary key that a foreign key still references, so it must go before
            // PK_PickingProcess is dropped. It is re-created near the end against
            // PickingProcesses.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderProcesses_PickingProcess_PickingProcessId",
                table: "OrderProcesses");

            // Dropped because its column is renamed from BatchID to BatchId below. It comes back
            // at the end as FK_PickTickets_PickTicketBatches_BatchId, with the same table, column
            // and principal.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickTicketBatches_BatchID",
                table: "PickTickets");

            // The second foreign key into PickingProcess. Both it and the OrderProcesses one must
            // be gone before that table's primary key can be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickingProcess_PickingProcessId",
                table: "PickTickets");

            // ShipmentDetails points at ShippingAddress through two columns, FromAddressId and
            // ToAddressId. Both constraints have to be dropped before PK_ShippingAddress can go.
            migrationBuilder.DropForeignKey(
                name: "FK_ShipmentDetails_ShippingAddress_FromAddressId",
                table: "ShipmentDetails");

            migrationBuilder.DropForeignKey(
                name: "FK_ShipmentDetails_ShippingAddress_ToAddressId",
                table: "ShipmentDetails");

            // The primary keys are dropped so that they can be re-added under names matching the
            // plural table names. The Id column and its values stay as they are.
            migrationBuilder.DropPrimaryKey(
                name: "PK_ShippingAddress",
                table: "ShippingAddress");

            migrationBuilder.DropPrimaryKey(
                name: "PK_PickingProcess",
                table: "PickingProcess");

            // A rename keeps every row and Id value. The ShipmentDetails address columns therefore
            // still match once their foreign keys are re-created against ShippingAddresses.
            migrationBuilder.RenameTable(
                name: "ShippingAddress",
                newName: "ShippingAddresses");

            // Same for PickingProcess. Existing PickingProcessId values in OrderProcesses and
            // PickTickets keep pointing at valid rows.
            migrationBuilder.RenameTable(
                name: "PickingProcess",
                newName: "PickingProcesses");

            // Only the letter case changes. The stored values carry over untouched, which the
            // re-created batch foreign key relies on.
            migrationBuilder.RenameColumn(
                name: "BatchID",
                table: "PickTickets",
                newName: "BatchId");

            // The index follows the column's new spelling. Its column list is unchanged.
            migrationBuilder.RenameIndex(
                name: "IX_PickTickets_BatchID",
                table: "PickTickets",
                newName: "IX_PickTickets_BatchId");

            // Nullable columns such as this one are added with no default, so every existing row
            // starts at NULL. SQL Server does not check NULL values against a foreign key, so the
            // constraints added later accept those rows.
            migrationBuilder.AddColumn<int>(
                name: "CartCompartmentId",
                table: "PickTickets",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "CartTypeId",
                table: "PickTickets",
                type: "int",
                nullable: true);

            // Declared as uniqueidentifier so that it matches the Facilities Id it references
            // through FK_PickTickets_Facilities_FacilityId.
            migrationBuilder.AddColumn<Guid>(
                name: "FacilityId",
                table: "PickTickets",
                type: "uniqueidentifier",
                nullable: true);

            // Required column. Existing PickTickets rows receive 0 here, and the column default
            // also gives 0 to later inserts that leave it out.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "PickTickets",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Shrinks the column from nvarchar(max) to at most seven characters and keeps it
            // required. SQL Server refuses the change if any stored value is longer than seven
            // characters.
            migrationBuilder.AlterColumn<string>(
                name: "FgColor",
                table: "PickTicketLines",
                type: "nvarchar(7)",
                maxLength: 7,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // Same narrowing for BgColor on PickTicketLines. The column stays non-null.
            migrationBuilder.AlterColumn<string>(
                name: "BgColor",
                table: "PickTicketLines",
                type: "nvarchar(7)",
                maxLength: 7,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // CurrentCartId and PreviousCartId both reference Carts through separate foreign keys
            // added later, so a line can name two different carts at once.
            migrationBuilder.AddColumn<int>(
                name: "CurrentCartId",
                table: "PickTicketLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DeviceId",
                table: "PickTicketLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "FulfillmentShortId",
                table: "PickTicketLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PreviousCartId",
                table: "PickTicketLines",
                type: "int",
                nullable: true);

            // Required column. Existing batches get BatchNumber 0, so no number is unique until
            // the application assigns real ones.
            migrationBuilder.AddColumn<int>(
                name: "BatchNumber",
                table: "PickTicketBatches",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Optional cart for a whole batch. NULL leaves the batch without a cart, and a value
            // must match a Carts Id once its foreign key exists.
            migrationBuilder.AddColumn<int>(
                name: "CartId",
                table: "PickTicketBatches",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "CartCompartmentId",
                table: "OrderFulfillments",
                type: "int",
                nullable: true);

            // Same pattern as PickTickets.Sequence: required, with 0 for existing rows and as the
            // column default.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "OrderFulfillments",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Required link from each OrderFulfillmentLineShorts row to a PickTicketLines row. A
            // unique index and a foreign key on it come further down, making the link one-to-one.
            migrationBuilder.AddColumn<Guid>(
                name: "PickTicketLineId",
                table: "OrderFulfillmentLineShorts",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Same nvarchar(7) narrowing as on PickTicketLines. Rows holding longer text would
            // make this step fail.
            migrationBuilder.AlterColumn<string>(
                name: "FgColor",
                table: "OrderFulfillmentLines",
                type: "nvarchar(7)",
                maxLength: 7,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AlterColumn<string>(
                name: "BgColor",
                table: "OrderFulfillmentLines",
                type: "nvarchar(7)",
                maxLength: 7,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AddColumn<int>(
                name: "CurrentCartId",
                table: "OrderFulfillmentLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DeviceId",
                table: "OrderFulfillmentLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PreviousCartId",
                table: "OrderFulfillmentLines",
                type: "int",
                nullable: true);

            // Lets a fulfillment line name an OrderFulfillmentLineShorts row through the ShortId
            // foreign key. That row in turn names its pick ticket line through PickTicketLineId.
            migrationBuilder.AddColumn<Guid>(
                name: "ShortId",
                table: "OrderFulfillmentLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DeviceId",
                table: "OrderAssemblyLines",
                type: "int",
                nullable: true);

            // Required ordering column for assemblies. Existing rows and inserts that omit it
            // receive 0.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "OrderAssemblies",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Added after the rename, so it lands on PickingProcesses. It is optional, and NULL
            // leaves a picking process without an allocation process.
            migrationBuilder.AddColumn<int>(
                name: "AllocationProcessId",
                table: "PickingProcesses",
                type: "int",
                nullable: true);

            // These keys must exist before the foreign keys that target the renamed tables are
            // added. SQL Server only lets a foreign key reference a primary key or unique
            // constraint.
            migrationBuilder.AddPrimaryKey(
                name: "PK_ShippingAddresses",
                table: "ShippingAddresses",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_PickingProcesses",
                table: "PickingProcesses",
                column: "Id");

            // Each new foreign key column gets a plain, non-unique index. Lookups by it, and the
            // reference checks SQL Server runs when a principal row is deleted, can then seek
            // instead of scan.
            migrationBuilder.CreateIndex(
                name: "IX_PickTickets_CartCompartmentId",
                table: "PickTickets",
                column: "CartCompartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTickets_CartTypeId",
                table: "PickTickets",
                column: "CartTypeId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTickets_FacilityId",
                table: "PickTickets",
                column: "FacilityId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_CurrentCartId",
                table: "PickTicketLines",
                column: "CurrentCartId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_DeviceId",
                table: "PickTicketLines",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_PreviousCartId",
                table: "PickTicketLines",
                column: "PreviousCartId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTicketBatches_CartId",
                table: "PickTicketBatches",
                column: "CartId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillments_CartCompartmentId",
                table: "OrderFulfillments",
                column: "CartCompartmentId");

            // Unique, so no two OrderFulfillmentLineShorts rows can hold the same
            // PickTicketLineId. An insert or update that would duplicate a value fails.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShorts_PickTicketLineId",
                table: "OrderFulfillmentLineShorts",
                column: "PickTicketLineId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_CurrentCartId",
                table: "OrderFulfillmentLines",
                column: "CurrentCartId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_DeviceId",
                table: "OrderFulfillmentLines",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_PreviousCartId",
                table: "OrderFulfillmentLines",
                column: "PreviousCartId");

            // Non-unique, so several fulfillment lines may point at the same
            // OrderFulfillmentLineShorts row.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_ShortId",
                table: "OrderFulfillmentLines",
                column: "ShortId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_DeviceId",
                table: "OrderAssemblyLines",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_PickingProcesses_AllocationProcessId",
                table: "PickingProcesses",
                column: "AllocationProcessId");

            // NoAction on delete and update means the database rejects deleting or re-keying a
            // Devices row that is still referenced. It neither cascades nor sets DeviceId to NULL,
            // so references must be cleared first. The same rule applies to every foreign key
            // below.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderAssemblyLines_Devices_DeviceId",
                table: "OrderAssemblyLines",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // OrderFulfillmentLines reaches Carts through two columns. SQL Server accepts this
            // because both use NoAction; cascading actions on both would be refused as multiple
            // cascade paths.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLines_Carts_CurrentCartId",
                table: "OrderFulfillmentLines",
                column: "CurrentCartId",
                principalTable: "Carts",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // The second path from OrderFulfillmentLines to Carts. It must also stay NoAction for
            // the reason given on CurrentCartId.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLines_Carts_PreviousCartId",
                table: "OrderFulfillmentLines",
                column: "PreviousCartId",
                principalTable: "Carts",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLines_Devices_DeviceId",
                table: "OrderFulfillmentLines",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // A non-NULL ShortId must match an existing OrderFulfillmentLineShorts Id. That row
            // cannot be deleted while a fulfillment line still points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLines_OrderFulfillmentLineShorts_ShortId",
                table: "OrderFulfillmentLines",
                column: "ShortId",
                principalTable: "OrderFulfillmentLineShorts",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Added WITH CHECK by default, so every existing PickTicketLineId must already match a
            // PickTicketLines Id, or this step fails.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLineShorts_PickTicketLines_PickTicketLineId",
                table: "OrderFulfillmentLineShorts",
                column: "PickTicketLineId",
                principalTable: "PickTicketLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillments_CartCompartments_CartCompartmentId",
                table: "OrderFulfillments",
                column: "CartCompartmentId",
                principalTable: "CartCompartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Restores the link dropped at the start, now aimed at the renamed table. Existing
            // PickingProcessId values pass the check because the rename kept every Id.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderProcesses_PickingProcesses_PickingProcessId",
                table: "OrderProcesses",
                column: "PickingProcessId",
                principalTable: "PickingProcesses",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Targets the column added to PickingProcesses above. It can only be created after the
            // rename and the new primary key.
            migrationBuilder.AddForeignKey(
                name: "FK_PickingProcesses_AllocationProcesses_AllocationProcessId",
                table: "PickingProcesses",
                column: "AllocationProcessId",
                principalTable: "AllocationProcesses",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketBatches_Carts_CartId",
                table: "PickTicketBatches",
                column: "CartId",
                principalTable: "Carts",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // PickTicketLines also reaches Carts through two columns, CurrentCartId and
            // PreviousCartId, both kept NoAction.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_Carts_CurrentCartId",
                table: "PickTicketLines",
                column: "CurrentCartId",
                principalTable: "Carts",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_Carts_PreviousCartId",
                table: "PickTicketLines",
                column: "PreviousCartId",
                principalTable: "Carts",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_Devices_DeviceId",
                table: "PickTicketLines",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // A ticket can name its own compartment and cart type independently of its batch's
            // CartId. Nothing here ties those values together.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_CartCompartments_CartCompartmentId",
                table: "PickTickets",
                column: "CartCompartmentId",
                principalTable: "CartCompartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_CartTypes_CartTypeId",
                table: "PickTickets",
                column: "CartTypeId",
                principalTable: "CartTypes",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Facilities is keyed by a uniqueidentifier, which is why FacilityId was added as Guid
            // rather than int.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_Facilities_FacilityId",
                table: "PickTickets",
                column: "FacilityId",
                principalTable: "Facilities",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Re-creates the batch link dropped at the start, under the new column spelling
            // BatchId. The renamed column still holds its old values, so existing rows pass the
            // check.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_PickTicketBatches_BatchId",
                table: "PickTickets",
                column: "BatchId",
                principalTable: "PickTicketBatches",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // The second re-created link into PickingProcesses. Together with the OrderProcesses
            // one, it accounts for both foreign keys dropped before the table rename.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_PickingProcesses_PickingProcessId",
                table: "PickTickets",
                column: "PickingProcessId",
                principalTable: "PickingProcesses",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // Re-creates both ShipmentDetails address links against ShippingAddresses. This runs
            // after PK_ShippingAddresses exists, which these constraints require.
            migrationBuilder.AddForeignKey(
                name: "FK_ShipmentDetails_ShippingAddresses_FromAddressId",
                table: "ShipmentDetails",
                column: "FromAddressId",
                principalTable: "ShippingAddresses",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);

            // The last step of Up. Once it completes, every constraint dropped at the start exists
            // again under names that follow the renamed tables and column.
            migrationBuilder.AddForeignKey(
                name: "FK_ShipmentDetails_ShippingAddresses_ToAddressId",
                table: "ShipmentDetails",
                column: "ToAddressId",
                principalTable: "ShippingAddresses",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }
    }
}
