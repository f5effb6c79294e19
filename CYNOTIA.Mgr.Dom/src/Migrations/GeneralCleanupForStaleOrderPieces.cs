/*
 * An Entity Framework Core migration whose Up step removes a group of allocation, picking, routing
 * and order-record tables, along with the links to them held by AppSettings, OrderHeaders, Orders,
 * OrderDetails, OrderFulfillmentLineShorts and PickTickets. It works in four stages: drop the
 * foreign keys, then the tables, then the indexes, then the columns. Foreign keys go first because
 * a table cannot be dropped while another table's constraint still references it. Indexes go
 * before their columns because the database may refuse to drop a column that an index still
 * covers. Only Up is defined here.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260418172752_GeneralCleanupForStaleOrderPieces")]
    public partial class GeneralCleanupForStaleOrderPieces : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each foreign key removed here lives on a table that stays and points at a table
            // dropped below, except the ShortId key on OrderDetails. If any of these were left in
            // place, the matching DropTable would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_AppSettings_AllocationProcesses_DefaultAllocationProcessId",
                table: "AppSettings");

            // OrderFulfillmentLineShorts is not dropped. Only this link from OrderDetails is cut,
            // and the ShortId column goes later in this method.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderDetails_OrderFulfillmentLineShorts_ShortId",
                table: "OrderDetails");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderDetails_OrderRecordLines_OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderHeaders_OrderProcesses_OrderProcessId",
                table: "OrderHeaders");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderHeaders_OrderRecords_OrderRecordId",
                table: "OrderHeaders");

            migrationBuilder.DropForeignKey(
                name: "FK_Orders_OrderProcesses_OrderProcessId",
                table: "Orders");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickingProcesses_PickingProcessId",
                table: "PickTickets");

            // These drops run only after every foreign key above is gone. Tables that appear only
            // here are assumed to have no referencing constraint outside this list.
            migrationBuilder.DropTable(
                name: "AllocationAutoInventoryFactors");

            migrationBuilder.DropTable(
                name: "AllocationAutoOrderLineFactors");

            migrationBuilder.DropTable(
                name: "AllocationManualInventorySorts");

            migrationBuilder.DropTable(
                name: "AllocationManualOrderLineSorts");

            migrationBuilder.DropTable(
                name: "AllocationManualOrderSorts");

            migrationBuilder.DropTable(
                name: "AllocationProcessArea");

            migrationBuilder.DropTable(
                name: "AllocationProcessZone");

            migrationBuilder.DropTable(
                name: "OrderProcessesToUserGroups");

            // OrderRecordLines is dropped before OrderRecords, and AllocationProcesses is dropped
            // last, after the allocation tables named above it.
            migrationBuilder.DropTable(
                name: "OrderRecordLines");

            migrationBuilder.DropTable(
                name: "OrderRecords");

            migrationBuilder.DropTable(
                name: "OrderMerges");

            migrationBuilder.DropTable(
                name: "OrderProcesses");

            migrationBuilder.DropTable(
                name: "PickingProcesses");

            migrationBuilder.DropTable(
                name: "RoutingProcess");

            migrationBuilder.DropTable(
                name: "AllocationProcesses");

            // Each index covers a foreign key column dropped below. Removing the index first lets
            // those DropColumn calls succeed.
            migrationBuilder.DropIndex(
                name: "IX_PickTickets_PickingProcessId",
                table: "PickTickets");

            migrationBuilder.DropIndex(
                name: "IX_Orders_OrderProcessId",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_OrderHeaders_OrderProcessId",
                table: "OrderHeaders");

            migrationBuilder.DropIndex(
                name: "IX_OrderHeaders_OrderRecordId",
                table: "OrderHeaders");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropIndex(
                name: "IX_OrderDetails_OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropIndex(
                name: "IX_OrderDetails_ShortId",
                table: "OrderDetails");

            migrationBuilder.DropIndex(
                name: "IX_AppSettings_DefaultAllocationProcessId",
                table: "AppSettings");

            // Data in these columns is discarded. Each column matches one dropped foreign key and
            // index, except ShortageResidue.
            migrationBuilder.DropColumn(
                name: "PickingProcessId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "OrderProcessId",
                table: "Orders");

            migrationBuilder.DropColumn(
                name: "OrderProcessId",
                table: "OrderHeaders");

            migrationBuilder.DropColumn(
                name: "OrderRecordId",
                table: "OrderHeaders");

            // ShortageResidue has no foreign key or index removed in this method, so it is a plain
            // column drop.
            migrationBuilder.DropColumn(
                name: "ShortageResidue",
                table: "OrderHeaders");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "ShortId",
                table: "OrderDetails");

            // Last step. Its foreign key and index were already removed at the start of the
            // method.
            migrationBuilder.DropColumn(
                name: "DefaultAllocationProcessId",
                table: "AppSettings");
        }
    }
}
