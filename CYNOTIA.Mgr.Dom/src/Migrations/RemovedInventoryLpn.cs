/*
 * Removes the InventoryLpns table along with the InventoryLpnId column and its index and foreign
 * key on CycleCounts, CycleCountsPerformed, Inventories and PoDetailReceipts; Down rebuilds that
 * same schema. Up works from the dependents inward: foreign keys go first so the referenced table
 * can be dropped, then each index, then the columns the indexes covered. Down reverses the path,
 * adding columns and the table before the indexes and foreign keys that need them. Rolling back
 * restores only structure, so the recreated table starts empty and every restored link column
 * holds NULL.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260121220622_RemovedInventoryLpn")]
    public partial class RemovedInventoryLpn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four foreign keys that reference InventoryLpns are dropped before the table
            // itself, because SQL Server refuses to drop a table that a foreign key constraint
            // still references.
            migrationBuilder.DropForeignKey(
                name: "FK_CycleCounts_InventoryLpns_InventoryLpnId",
                table: "CycleCounts");

            migrationBuilder.DropForeignKey(
                name: "FK_CycleCountsPerformed_InventoryLpns_InventoryLpnId",
                table: "CycleCountsPerformed");

            migrationBuilder.DropForeignKey(
                name: "FK_Inventories_InventoryLpns_InventoryLpnId",
                table: "Inventories");

            migrationBuilder.DropForeignKey(
                name: "FK_PoDetailReceipts_InventoryLpns_InventoryLpnId",
                table: "PoDetailReceipts");

            // By this step no constraint points at InventoryLpns, so the drop succeeds; its own
            // rows, including its key to Locations, are removed with it.
            migrationBuilder.DropTable(
                name: "InventoryLpns");

            // Each index on an InventoryLpnId column is dropped before that column, since SQL
            // Server will not drop a column that an index still depends on.
            migrationBuilder.DropIndex(
                name: "IX_PoDetailReceipts_InventoryLpnId",
                table: "PoDetailReceipts");

            migrationBuilder.DropIndex(
                name: "IX_Inventories_InventoryLpnId",
                table: "Inventories");

            migrationBuilder.DropIndex(
                name: "IX_CycleCountsPerformed_InventoryLpnId",
                table: "CycleCountsPerformed");

            migrationBuilder.DropIndex(
                name: "IX_CycleCounts_InventoryLpnId",
                table: "CycleCounts");

            // Dropping the four link columns discards whatever LPN association each row held; Down
            // cannot bring those values back.
            migrationBuilder.DropColumn(
                name: "InventoryLpnId",
                table: "PoDetailReceipts");

            migrationBuilder.DropColumn(
                name: "InventoryLpnId",
                table: "Inventories");

            migrationBuilder.DropColumn(
                name: "InventoryLpnId",
                table: "CycleCountsPerformed");

            migrationBuilder.DropColumn(
                name: "InventoryLpnId",
                table: "CycleCounts");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link columns return as nullable int so they can be added to tables that already
            // hold rows; every existing row gets NULL, meaning no LPN.
            migrationBuilder.AddColumn<int>(
                name: "InventoryLpnId",
                table: "PoDetailReceipts",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InventoryLpnId",
                table: "Inventories",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InventoryLpnId",
                table: "CycleCountsPerformed",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InventoryLpnId",
                table: "CycleCounts",
                type: "int",
                nullable: true);

            // The table is rebuilt with the columns it had before Up ran, but with no rows, so Id
            // values start again from the identity seed.
            migrationBuilder.CreateTable(
                name: "InventoryLpns",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    LocationId = table.Column<int>(type: "int", nullable: false),
                    CreatedDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedUserId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedUserName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Lpn = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UpdatedDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryLpns", x => x.Id);
                    // Cascade delete here means deleting a Locations row also deletes every
                    // InventoryLpns row whose LocationId points to it.
                    table.ForeignKey(
                        name: "FK_InventoryLpns_Locations_LocationId",
                        column: x => x.LocationId,
                        principalTable: "Locations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // These four indexes recreate the ones Up dropped on the link columns; the columns
            // already exist at this point because they were added first.
            migrationBuilder.CreateIndex(
                name: "IX_PoDetailReceipts_InventoryLpnId",
                table: "PoDetailReceipts",
                column: "InventoryLpnId");

            migrationBuilder.CreateIndex(
                name: "IX_Inventories_InventoryLpnId",
                table: "Inventories",
                column: "InventoryLpnId");

            migrationBuilder.CreateIndex(
                name: "IX_CycleCountsPerformed_InventoryLpnId",
                table: "CycleCountsPerformed",
                column: "InventoryLpnId");

            migrationBuilder.CreateIndex(
                name: "IX_CycleCounts_InventoryLpnId",
                table: "CycleCounts",
                column: "InventoryLpnId");

            // The index on LocationId backs the foreign key to Locations declared when the table
            // was created.
            migrationBuilder.CreateIndex(
                name: "IX_InventoryLpns_LocationId",
                table: "InventoryLpns",
                column: "LocationId");

            // The four foreign keys come last because both the InventoryLpns table and the
            // InventoryLpnId columns must already exist; no delete action is given, so unlike the
            // Locations key they do not cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_CycleCounts_InventoryLpns_InventoryLpnId",
                table: "CycleCounts",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_CycleCountsPerformed_InventoryLpns_InventoryLpnId",
                table: "CycleCountsPerformed",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Inventories_InventoryLpns_InventoryLpnId",
                table: "Inventories",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_PoDetailReceipts_InventoryLpns_InventoryLpnId",
                table: "PoDetailReceipts",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");
        }
    }
}
