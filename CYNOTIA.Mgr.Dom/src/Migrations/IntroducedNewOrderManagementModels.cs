/*
 * Reverses a schema migration for order management by undoing its changes in dependency order. It
 * first removes foreign keys that link the existing OrderProcesses, PrintJobs and
 * AssemblyProductions tables to the tables being removed. Next it drops those tables. Last, it
 * removes the indexes and columns it had added to PrintJobs and OrderProcesses. Each step relies
 * on the one before it no longer holding a reference.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class IntroducedNewOrderManagementModels : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These two foreign keys on OrderProcesses must go before PickingProcess and
            // RoutingProcess are dropped further down; otherwise the database would refuse to drop
            // a table that is still referenced.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderProcesses_PickingProcess_PickingProcessId",
                table: "OrderProcesses");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderProcesses_RoutingProcess_RoutingProcessId",
                table: "OrderProcesses");

            // PrintJobs is kept, so its link to OrderFulfillments is removed here before that
            // table is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_PrintJobs_OrderFulfillments_OrderFulfillmentId",
                table: "PrintJobs");

            // Removing this key lets LpnActivities be dropped before AssemblyProductions, even
            // though AssemblyProductions still points at it.
            migrationBuilder.DropForeignKey(
                name: "FK_AssemblyProductions_LpnActivities_LpnActivityId",
                table: "AssemblyProductions");

            // Table order matters: a table that another remaining table still references by
            // foreign key cannot be dropped until the referencing table is gone.
            migrationBuilder.DropTable(
                name: "AssemblyConsumptions");

            migrationBuilder.DropTable(
                name: "Packs");

            migrationBuilder.DropTable(
                name: "Picks");

            migrationBuilder.DropTable(
                name: "PickTicketLineShortsPerformed");

            migrationBuilder.DropTable(
                name: "RoutingProcess");

            migrationBuilder.DropTable(
                name: "LpnActivities");

            migrationBuilder.DropTable(
                name: "OrderAssemblyLines");

            migrationBuilder.DropTable(
                name: "OrderFulfillmentLines");

            migrationBuilder.DropTable(
                name: "AssemblyProductions");

            migrationBuilder.DropTable(
                name: "OrderAssemblies");

            migrationBuilder.DropTable(
                name: "OrderFulfillments");

            migrationBuilder.DropTable(
                name: "PickTicketLines");

            migrationBuilder.DropTable(
                name: "PickTicketLineShorts");

            migrationBuilder.DropTable(
                name: "PickTickets");

            migrationBuilder.DropTable(
                name: "OrderLines");

            migrationBuilder.DropTable(
                name: "PickTicketBatches");

            migrationBuilder.DropTable(
                name: "PickingProcess");

            migrationBuilder.DropTable(
                name: "Orders");

            migrationBuilder.DropTable(
                name: "ShipmentDetails");

            migrationBuilder.DropTable(
                name: "ShippingAddress");

            // Each index is removed before its column below, because an indexed column generally
            // cannot be dropped.
            migrationBuilder.DropIndex(
                name: "IX_PrintJobs_OrderFulfillmentId",
                table: "PrintJobs");

            migrationBuilder.DropIndex(
                name: "IX_OrderProcesses_PickingProcessId",
                table: "OrderProcesses");

            migrationBuilder.DropIndex(
                name: "IX_OrderProcesses_RoutingProcessId",
                table: "OrderProcesses");

            // With their indexes and keys gone, the columns added to PrintJobs can now be removed.
            migrationBuilder.DropColumn(
                name: "OrderFulfillmentId",
                table: "PrintJobs");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "PrintJobs");

            // Dropping these reference columns restores OrderProcesses to its shape before the
            // migration.
            migrationBuilder.DropColumn(
                name: "PickingProcessId",
                table: "OrderProcesses");

            migrationBuilder.DropColumn(
                name: "RoutingProcessId",
                table: "OrderProcesses");
        }
    }
}
