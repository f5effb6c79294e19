/*
 * Moves allocation-process inventory restrictions from one integer column on AllocationProcesses
 * to two pair tables, one for areas and one for zones, and adds text columns Areas and Zones to
 * AllocationAutoInventoryFactors. Up applies these schema changes and Down reverses them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <summary>
    /// These attributes bind the migration to ManagerContext's model. The timestamped id sets where
    /// it falls in the order of applied migrations.
    /// </summary>
    [DbContext(typeof(ManagerContext))]
    [Migration("20250227193539_MoreUpdatesForAllocationProcess")]
    public class MoreUpdatesForAllocationProcess : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values. Down re-adds it but cannot restore
            // them.
            migrationBuilder.DropColumn(
                name: "InventoryLocalityRestrictions",
                table: "AllocationProcesses");

            // The column is nullable, so rows that already exist get NULL rather than needing a
            // default.
            migrationBuilder.AddColumn<string>(
                name: "Areas",
                table: "AllocationAutoInventoryFactors",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Zones",
                table: "AllocationAutoInventoryFactors",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "AllocationProcessArea",
                columns: table => new
                {
                    AllocationProcessId = table.Column<int>(type: "int", nullable: false),
                    InventoryAreaRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets each process–area pair appear only once. It also
                    // indexes lookups that start from AllocationProcessId.
                    table.PrimaryKey("PK_AllocationProcessArea", x => new { x.AllocationProcessId, x.InventoryAreaRestrictionsId });
                });

            migrationBuilder.CreateTable(
                name: "AllocationProcessZone",
                columns: table => new
                {
                    AllocationProcessId = table.Column<int>(type: "int", nullable: false),
                    InventoryZoneRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AllocationProcessZone", x => new { x.AllocationProcessId, x.InventoryZoneRestrictionsId });
                });

            // The primary key leads with AllocationProcessId, so queries that filter only on the
            // restriction id need this separate index.
            migrationBuilder.CreateIndex(
                name: "IX_AllocationProcessArea_InventoryAreaRestrictionsId",
                table: "AllocationProcessArea",
                column: "InventoryAreaRestrictionsId");

            migrationBuilder.CreateIndex(
                name: "IX_AllocationProcessZone_InventoryZoneRestrictionsId",
                table: "AllocationProcessZone",
                column: "InventoryZoneRestrictionsId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops what Up created before it re-adds the removed column.
            migrationBuilder.DropTable(
                name: "AllocationProcessArea");

            migrationBuilder.DropTable(
                name: "AllocationProcessZone");

            migrationBuilder.DropColumn(
                name: "Areas",
                table: "AllocationAutoInventoryFactors");

            migrationBuilder.DropColumn(
                name: "Zones",
                table: "AllocationAutoInventoryFactors");

            // Each row that exists on rollback gets 0, because the earlier values are gone.
            migrationBuilder.AddColumn<int>(
                name: "InventoryLocalityRestrictions",
                table: "AllocationProcesses",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
