/*
 * Undoes a schema change by removing the print-job, printer, print-station, print-agent and
 * printer-purpose tables, along with the link columns this change added to Devices and
 * PrintMessages. Foreign keys on the tables that remain go first, then the tables, then the
 * indexes and columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations;

/// <inheritdoc />
public partial class BringBackNewPrintStructures : Migration
{
  /// <inheritdoc />
  protected override void Down(MigrationBuilder migrationBuilder)
  {
    // These constraints on Devices and PrintMessages point at PrintStationsNew and PrintJobs, so
    // they must be removed before those tables can be dropped.
    migrationBuilder.DropForeignKey(
        name: "FK_Devices_PrintStationsNew_NewPrintStationId",
        table: "Devices");

    migrationBuilder.DropForeignKey(
        name: "FK_PrintMessages_PrintJobs_SourcePrintJobId",
        table: "PrintMessages");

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

    // This index and the next cover the link columns, and they are removed before those columns
    // are dropped.
    migrationBuilder.DropIndex(
        name: "IX_PrintMessages_SourcePrintJobId",
        table: "PrintMessages");

    migrationBuilder.DropIndex(
        name: "IX_Devices_NewPrintStationId",
        table: "Devices");

    migrationBuilder.DropColumn(
        name: "SourcePrintJobId",
        table: "PrintMessages");

    migrationBuilder.DropColumn(
        name: "NewPrintStationId",
        table: "Devices");
  }
}
