/*
 * Creates two join tables in the database that link allocation processes to the inventory areas
 * and zones they are restricted to. Both tables share one shape: two non-null int columns that
 * together form the primary key, and each column is a foreign key with cascade delete. The tables
 * hold only these id pairs and no other data.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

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
            // Each row links one allocation process to one area it is restricted to.
            migrationBuilder.CreateTable(
                name: "AllocationProcessArea",
                columns: table => new
                {
                    AllocationProcessesId = table.Column<int>(type: "int", nullable: false),
                    InventoryAreaRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key makes each process–area pair unique, so inserting the same
                    // pair twice fails.
                    table.PrimaryKey("PK_AllocationProcessArea", x => new { x.AllocationProcessesId, x.InventoryAreaRestrictionsId });
                    // Deleting an allocation process removes its area links, so no row is left
                    // pointing at a missing process.
                    table.ForeignKey(
                        name: "FK_AllocationProcessArea_AllocationProcesses_AllocationProcessesId",
                        column: x => x.AllocationProcessesId,
                        principalTable: "AllocationProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an area likewise removes every link to it, while the processes
                    // themselves stay in place.
                    table.ForeignKey(
                        name: "FK_AllocationProcessArea_Areas_InventoryAreaRestrictionsId",
                        column: x => x.InventoryAreaRestrictionsId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Mirrors the area table for zones, with the same key and the same delete rules.
            migrationBuilder.CreateTable(
                name: "AllocationProcessZone",
                columns: table => new
                {
                    AllocationProcessesId = table.Column<int>(type: "int", nullable: false),
                    InventoryZoneRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // There is one row per process–zone pair. For example, process 5 restricted to
                    // zones 2 and 7 gives rows (5,2) and (5,7), and a second (5,2) is rejected.
                    table.PrimaryKey("PK_AllocationProcessZone", x => new { x.AllocationProcessesId, x.InventoryZoneRestrictionsId });
                    table.ForeignKey(
                        name: "FK_AllocationProcessZone_AllocationProcesses_AllocationProcessesId",
                        column: x => x.AllocationProcessesId,
                        principalTable: "AllocationProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Zones means a deleted zone drops out of every process's zone
                    // restrictions.
                    table.ForeignKey(
                        name: "FK_AllocationProcessZone_Zones_InventoryZoneRestrictionsId",
                        column: x => x.InventoryZoneRestrictionsId,
                        principalTable: "Zones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
