/*
 * Reverts the order-management schema changes by undoing them through EF Core's MigrationBuilder,
 * in dependency order. Foreign keys are dropped first, then the tables, then the indexes and
 * columns that were added to existing tables. Two renamed columns get their old names back, a
 * shortened text column is widened again, and the removed nullable columns are added back. Each
 * step expects the schema left by the previous step, so the order of the calls matters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using System;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20250131050712_SignificantUpdatesToOrderManagement")]
    public partial class SignificantUpdatesToOrderManagement : Migration
    {
        /// <summary>
        /// Runs when the database is rolled back past this migration. Every operation goes into one
        /// MigrationBuilder, and EF Core runs them in the order they are listed.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // By EF Core's naming convention, these keys link AppSettings and OrderDetails to
            // AllocationProcesses and OrderRecordLines. AppSettings and OrderDetails are kept, so
            // the keys must go before those two tables can be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_AppSettings_AllocationProcesses_DefaultAllocationProcessId",
                table: "AppSettings");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderDetails_OrderRecordLines_OrderRecordLineId",
                table: "OrderDetails");

            // These tables go before OrderProcesses and AllocationProcesses, which are dropped
            // last among the tables.
            migrationBuilder.DropTable(
                name: "AreaOrderProcess");

            migrationBuilder.DropTable(
                name: "OrderHeaderOrderProcess");

            migrationBuilder.DropTable(
                name: "OrderProcessesToUserGroups");

            migrationBuilder.DropTable(
                name: "OrderProcessOrderRecord");

            migrationBuilder.DropTable(
                name: "OrderProcessZone");

            migrationBuilder.DropTable(
                name: "OrderRecordLines");

            migrationBuilder.DropTable(
                name: "OrderProcesses");

            migrationBuilder.DropTable(
                name: "AllocationProcesses");

            // SQL Server will not drop a column that an index still covers, so these indexes go
            // before OrderRecordLineId and DefaultAllocationProcessId are dropped below.
            migrationBuilder.DropIndex(
                name: "IX_OrderDetails_OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropIndex(
                name: "IX_AppSettings_DefaultAllocationProcessId",
                table: "AppSettings");

            // Dropping these columns loses their data for good, such as picking and packing times,
            // so running Up again does not restore it.
            migrationBuilder.DropColumn(
                name: "PickingSettings",
                table: "UserGroups");

            migrationBuilder.DropColumn(
                name: "CustomerName",
                table: "OrderRecords");

            migrationBuilder.DropColumn(
                name: "VendorName",
                table: "OrderRecords");

            migrationBuilder.DropColumn(
                name: "BgColor",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "FgColor",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "LastAllocationDateTime",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PackStatus",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PackedBy",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PackingCompletedDateTime",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PackingStartedDateTime",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PickedBy",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PickingCompletedDateTime",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "PickingStartedDateTime",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "DefaultAllocationProcessId",
                table: "AppSettings");

            migrationBuilder.DropColumn(
                name: "DefaultAllocationTriggers",
                table: "AppSettings");

            // A rename keeps the stored values. A row whose PickStatus held 2 holds 2 in
            // CommittedQuantity afterwards.
            migrationBuilder.RenameColumn(
                name: "PickStatus",
                table: "OrderDetails",
                newName: "CommittedQuantity");

            migrationBuilder.RenameColumn(
                name: "PackActive",
                table: "OrderDetails",
                newName: "NeedsCommit");

            // Widening nvarchar(280) to nvarchar(max) cannot cut off any existing note.
            migrationBuilder.AlterColumn<string>(
                name: "InternalNotes",
                table: "OrderRecords",
                type: "nvarchar(max)",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(280)",
                oldMaxLength: 280,
                oldNullable: true);

            // The re-added columns are nullable and have no default, so every existing row gets
            // NULL in them.
            migrationBuilder.AddColumn<int>(
                name: "DefaultAllocationMethod",
                table: "OrderRecords",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AllocationMethod",
                table: "OrderHeaders",
                type: "int",
                nullable: true);

            // Existing order headers get a NULL fulfil-at time, so code that reads the column must
            // allow for no value.
            migrationBuilder.AddColumn<DateTime>(
                name: "FulfillAtDateTime",
                table: "OrderHeaders",
                type: "datetime2",
                nullable: true);
        }
    }
}
