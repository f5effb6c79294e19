/*
 * An Entity Framework Core migration bound to ManagerContext that removes the two join tables
 * linking order processes to areas and to zones. Up drops both tables. Down rebuilds them, each
 * with a composite primary key over its two id columns, cascading foreign keys to both parent
 * tables, and an index on the key column that is not leading.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260121231709_RemovedAreaAndZoneRestrictionsOnOrderProcess")]
    public partial class RemovedAreaAndZoneRestrictionsOnOrderProcess : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every stored area-to-order-process link, and Down
            // recreates only the empty schema, not those rows.
            migrationBuilder.DropTable(
                name: "AreaOrderProcess");

            migrationBuilder.DropTable(
                name: "OrderProcessZone");
        }

        /// <summary>
        /// The recreated foreign keys reference Area, Zone and OrderProcess by Id, so those tables
        /// must already exist when this runs.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "AreaOrderProcess",
                columns: table => new
                {
                    AreaRestrictionsId = table.Column<int>(type: "int", nullable: false),
                    OrderProcessesId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key stops a pair from being stored twice, and its leading
                    // AreaRestrictionsId column already serves lookups by area.
                    table.PrimaryKey("PK_AreaOrderProcess", x => new { x.AreaRestrictionsId, x.OrderProcessesId });
                    // With cascade, deleting an Area or an OrderProcess row also deletes its link
                    // rows.
                    table.ForeignKey(
                        name: "FK_AreaOrderProcess_Area_AreaRestrictionsId",
                        column: x => x.AreaRestrictionsId,
                        principalTable: "Area",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AreaOrderProcess_OrderProcess_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcess",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The key here leads with OrderProcessesId, the reverse of the area table, so the
            // extra index goes on the zone column instead.
            migrationBuilder.CreateTable(
                name: "OrderProcessZone",
                columns: table => new
                {
                    OrderProcessesId = table.Column<int>(type: "int", nullable: false),
                    ZoneRestrictionsId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderProcessZone", x => new { x.OrderProcessesId, x.ZoneRestrictionsId });
                    table.ForeignKey(
                        name: "FK_OrderProcessZone_OrderProcess_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcess",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrderProcessZone_Zone_ZoneRestrictionsId",
                        column: x => x.ZoneRestrictionsId,
                        principalTable: "Zone",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The index covers lookups by order process, which the composite key cannot serve
            // because OrderProcessesId is its second column.
            migrationBuilder.CreateIndex(
                name: "IX_AreaOrderProcess_OrderProcessesId",
                table: "AreaOrderProcess",
                column: "OrderProcessesId");

            // The index covers zone lookups and cascading deletes from Zone.
            migrationBuilder.CreateIndex(
                name: "IX_OrderProcessZone_ZoneRestrictionsId",
                table: "OrderProcessZone",
                column: "ZoneRestrictionsId");
        }
    }
}
