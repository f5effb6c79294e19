using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class PrintingReArchitecture : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Devices_PrintStationsNew_NewPrintStationId",
                table: "Devices");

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

            migrationBuilder.DropIndex(
                name: "IX_Devices_NewPrintStationId",
                table: "Devices");

            migrationBuilder.DropColumn(
                name: "LastSeenDateTime",
                table: "Devices");

            migrationBuilder.DropColumn(
                name: "NewPrintStationId",
                table: "Devices");
        }
    }
}
