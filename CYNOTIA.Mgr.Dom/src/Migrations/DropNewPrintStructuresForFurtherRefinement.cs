/*
 * Removes the print structures from the database. It first drops the foreign key from Devices to
 * PrintStationsNew, then deletes seven print tables, and last removes the Devices index and column
 * that pointed at the stations.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260406170638_DropNewPrintStructuresForFurtherRefinement")]
    public partial class DropNewPrintStructuresForFurtherRefinement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This foreign key goes first, because PrintStationsNew cannot be dropped while
            // Devices still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Devices_PrintStationsNew_NewPrintStationId",
                table: "Devices");

            // The drops run in the order listed, so a table still referenced by another may fail
            // if this order is changed.
            migrationBuilder.DropTable(
                name: "PrinterToStationAssignment");

            migrationBuilder.DropTable(
                name: "PrintJobs");

            migrationBuilder.DropTable(
                name: "PrintersNew");

            migrationBuilder.DropTable(
                name: "PrintJobBatch");

            migrationBuilder.DropTable(
                name: "PrintStationsNew");

            migrationBuilder.DropTable(
                name: "PrinterPurposes");

            migrationBuilder.DropTable(
                name: "PrintAgents");

            // The index is removed before NewPrintStationId, the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Devices_NewPrintStationId",
                table: "Devices");

            migrationBuilder.DropColumn(
                name: "NewPrintStationId",
                table: "Devices");
        }
    }
}
