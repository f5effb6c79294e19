/*
 * Reverses this migration's schema changes for order, picking, allocation and fulfillment-routing
 * process data. It first removes foreign keys from the AppSettings, Orders and PickTickets tables,
 * then drops the process tables, then removes the indexes and columns those keys used. This order
 * is needed because a table cannot be dropped while another table's foreign key still points at
 * it. Rows in dropped tables and columns are lost.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class BroughtBackProcesses : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These constraints point from tables that survive the rollback into OrderProcesses
            // and PickingProcesses, so they must go before those tables are dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_AppSettings_OrderProcesses_DefaultFulfillableOrderProcessId",
                table: "AppSettings");

            migrationBuilder.DropForeignKey(
                name: "FK_AppSettings_OrderProcesses_DefaultWorkOrderProcessId",
                table: "AppSettings");

            migrationBuilder.DropForeignKey(
                name: "FK_Orders_OrderProcesses_OrderProcessId",
                table: "Orders");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickingProcesses_PickingProcessId",
                table: "PickTickets");

            // Link tables such as OrderProcessesToUserGroups and ZoneZoneCategory are dropped
            // first, ahead of the process and category tables their names refer to.
            migrationBuilder.DropTable(
                name: "AllocationZonePreferences");

            migrationBuilder.DropTable(
                name: "FulfillmentRoutingFacilityPriorities");

            migrationBuilder.DropTable(
                name: "OrderProcessesToUserGroups");

            migrationBuilder.DropTable(
                name: "ZoneZoneCategory");

            migrationBuilder.DropTable(
                name: "OrderProcesses");

            migrationBuilder.DropTable(
                name: "ZoneCategory");

            migrationBuilder.DropTable(
                name: "FulfillmentRoutingProcesses");

            migrationBuilder.DropTable(
                name: "PickingProcesses");

            migrationBuilder.DropTable(
                name: "FulfillmentRoutingFacilitySelectionStrategies");

            migrationBuilder.DropTable(
                name: "FulfillmentShortReroutingProcesses");

            migrationBuilder.DropTable(
                name: "AllocationProcesses");

            // Indexes on the former foreign-key columns are removed before the columns themselves
            // are dropped below.
            migrationBuilder.DropIndex(
                name: "IX_PickTickets_PickingProcessId",
                table: "PickTickets");

            migrationBuilder.DropIndex(
                name: "IX_Orders_OrderProcessId",
                table: "Orders");

            migrationBuilder.DropIndex(
                name: "IX_AppSettings_DefaultFulfillableOrderProcessId",
                table: "AppSettings");

            migrationBuilder.DropIndex(
                name: "IX_AppSettings_DefaultWorkOrderProcessId",
                table: "AppSettings");

            // Dropping these columns discards every process assignment stored on existing pick
            // tickets and orders.
            migrationBuilder.DropColumn(
                name: "PickingProcessId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "OrderProcessId",
                table: "Orders");

            // These facility columns have no index or key dropped in this method, so they are
            // removed directly.
            migrationBuilder.DropColumn(
                name: "CanBeHub",
                table: "Facilities");

            migrationBuilder.DropColumn(
                name: "CanBeTransferSource",
                table: "Facilities");

            migrationBuilder.DropColumn(
                name: "FulfillmentCapable",
                table: "Facilities");

            // The AppSettings default-process columns go last, after their foreign keys and
            // indexes were removed above.
            migrationBuilder.DropColumn(
                name: "DefaultFulfillableOrderProcessId",
                table: "AppSettings");

            migrationBuilder.DropColumn(
                name: "DefaultWorkOrderProcessId",
                table: "AppSettings");
        }
    }
}
