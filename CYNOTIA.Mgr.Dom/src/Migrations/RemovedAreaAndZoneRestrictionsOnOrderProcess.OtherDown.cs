/*
 * Undoes the migration by recreating two join tables that link order processes to areas and to
 * zones. Each table holds two non-null integer columns that together form the primary key, and
 * each column references the Id of its principal table with cascade delete. The tables come back
 * empty, since no rows are inserted here.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260121231709_RemovedAreaAndZoneRestrictionsOnOrderProcess")]
    public partial class RemovedAreaAndZoneRestrictionsOnOrderProcess : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The Areas and OrderProcesses tables must already exist when this runs, since both
            // foreign keys point at their Id columns.
            migrationBuilder.CreateTable(
                name: "AreaOrderProcess",
                columns: table => new
                {
                    AreaRestrictionsId = table.Column<int>(type: "INTEGER", nullable: false),
                    OrderProcessesId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets each area and order process pair appear once, so a
                    // second row with area 3 and process 7 would be rejected.
                    table.PrimaryKey("PK_AreaOrderProcess", x => new { x.AreaRestrictionsId, x.OrderProcessesId });
                    // Cascade delete means removing an area also removes its link rows, so no row
                    // is left pointing at a missing area.
                    table.ForeignKey(
                        name: "FK_AreaOrderProcess_Areas_AreaRestrictionsId",
                        column: x => x.AreaRestrictionsId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AreaOrderProcess_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "OrderProcessZone",
                columns: table => new
                {
                    OrderProcessesId = table.Column<int>(type: "INTEGER", nullable: false),
                    ZoneRestrictionsId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Key order here puts the order process column first, unlike the area table.
                    table.PrimaryKey("PK_OrderProcessZone", x => new { x.OrderProcessesId, x.ZoneRestrictionsId });
                    table.ForeignKey(
                        name: "FK_OrderProcessZone_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a zone likewise removes its link rows in this table.
                    table.ForeignKey(
                        name: "FK_OrderProcessZone_Zones_ZoneRestrictionsId",
                        column: x => x.ZoneRestrictionsId,
                        principalTable: "Zones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
