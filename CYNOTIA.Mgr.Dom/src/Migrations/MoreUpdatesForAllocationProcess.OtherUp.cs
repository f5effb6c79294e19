/*
 * Schema step that adds two link tables, one tying allocation processes to areas and one tying
 * them to zones. Each row pairs one process id with one area or zone id. Both ids form the key,
 * and deleting either side removes the row.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20250227193539_MoreUpdatesForAllocationProcess")]
    public partial class MoreUpdatesForAllocationProcess : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Neither column is nullable, so each row links one process to one area; a process
            // with no rows here has no area restrictions stored.
            migrationBuilder.CreateTable(
                name: "AllocationProcessArea",
                columns: table => new
                {
                    AllocationProcessesId = table.Column<int>(type: "int", nullable: false),
                    InventoryAreaRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows a given process and area pair at most once, so
                    // inserting the same pair again fails.
                    table.PrimaryKey("PK_AllocationProcessArea", x => new { x.AllocationProcessesId, x.InventoryAreaRestrictionsId });
                    // Deleting an allocation process removes all of its area links with it.
                    table.ForeignKey(
                        name: "FK_AllocationProcessArea_AllocationProcesses_AllocationProcessesId",
                        column: x => x.AllocationProcessesId,
                        principalTable: "AllocationProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an area removes only its link rows; the allocation processes that
                    // referenced it remain.
                    table.ForeignKey(
                        name: "FK_AllocationProcessArea_Areas_InventoryAreaRestrictionsId",
                        column: x => x.InventoryAreaRestrictionsId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same shape as the area table but targeting zones, so a process can carry area and
            // zone restrictions independently.
            migrationBuilder.CreateTable(
                name: "AllocationProcessZone",
                columns: table => new
                {
                    AllocationProcessesId = table.Column<int>(type: "int", nullable: false),
                    InventoryZoneRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // As with areas, a process and zone pair can be stored only once.
                    table.PrimaryKey("PK_AllocationProcessZone", x => new { x.AllocationProcessesId, x.InventoryZoneRestrictionsId });
                    table.ForeignKey(
                        name: "FK_AllocationProcessZone_AllocationProcesses_AllocationProcessesId",
                        column: x => x.AllocationProcessesId,
                        principalTable: "AllocationProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a zone drops just its links, leaving the processes intact.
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
