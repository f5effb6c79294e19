/*
 * Renames the InventoryLpn table to InventoryLpns and adds one replenishment flag column to Groups
 * and two replenishment setting columns to AppSettings. Up removes every key constraint tied to
 * the old table, renames the table and its LocationId index, adds the columns, then rebuilds the
 * primary key and the four foreign keys under names that carry the new table name. Down undoes
 * each of these steps in the same order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20240213150916_ReplenUpdates")]
    public partial class ReplenUpdates : Migration
    {
        /// <summary>
        /// The order matters: the primary key cannot be dropped while foreign keys still reference
        /// it, and the rebuilt constraints must point at the renamed table, so every drop comes
        /// first and every add comes last.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // These four constraints either reference InventoryLpn's primary key or belong to
            // InventoryLpn itself, and their names embed the old table name.
            migrationBuilder.DropForeignKey(
                name: "FK_CycleCounts_InventoryLpn_InventoryLpnId",
                table: "CycleCounts");

            migrationBuilder.DropForeignKey(
                name: "FK_Inventories_InventoryLpn_InventoryLpnId",
                table: "Inventories");

            migrationBuilder.DropForeignKey(
                name: "FK_InventoryLpn_Locations_LocationId",
                table: "InventoryLpn");

            migrationBuilder.DropForeignKey(
                name: "FK_PoDetailReceipts_InventoryLpn_InventoryLpnId",
                table: "PoDetailReceipts");

            // This can only succeed once the four referencing foreign keys above are gone.
            migrationBuilder.DropPrimaryKey(
                name: "PK_InventoryLpn",
                table: "InventoryLpn");

            // The table is renamed with its data intact, so existing rows keep their Id values and
            // stay valid targets for the foreign keys recreated below.
            migrationBuilder.RenameTable(
                name: "InventoryLpn",
                newName: "InventoryLpns");

            // An index name is not changed by the table rename, so it is renamed here to match the
            // new table name.
            migrationBuilder.RenameIndex(
                name: "IX_InventoryLpn_LocationId",
                table: "InventoryLpns",
                newName: "IX_InventoryLpns_LocationId");

            // Because the column is non-nullable, existing Groups rows need a value, and the
            // default of false supplies it.
            migrationBuilder.AddColumn<bool>(
                name: "AllowPickFromReplenishmentLocation",
                table: "Groups",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Existing AppSettings rows receive 0 for this column and the next one. Code that
            // reads these columns as enums should map 0 to an intended member.
            migrationBuilder.AddColumn<int>(
                name: "ReplenBackstockDepletionStrategy",
                table: "AppSettings",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "ReplenInventoryNeedCalculationType",
                table: "AppSettings",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The key is recreated on the same Id column, now under a name that matches the
            // renamed table.
            migrationBuilder.AddPrimaryKey(
                name: "PK_InventoryLpns",
                table: "InventoryLpns",
                column: "Id");

            // No onDelete is given, so deleting an InventoryLpns row that is still referenced here
            // is rejected rather than cascaded; the same holds for Inventories and
            // PoDetailReceipts.
            migrationBuilder.AddForeignKey(
                name: "FK_CycleCounts_InventoryLpns_InventoryLpnId",
                table: "CycleCounts",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Inventories_InventoryLpns_InventoryLpnId",
                table: "Inventories",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");

            // This is the one cascading relationship: deleting a Locations row also deletes its
            // InventoryLpns rows. The deletes that the referencing tables block can then stop that
            // location delete.
            migrationBuilder.AddForeignKey(
                name: "FK_InventoryLpns_Locations_LocationId",
                table: "InventoryLpns",
                column: "LocationId",
                principalTable: "Locations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_PoDetailReceipts_InventoryLpns_InventoryLpnId",
                table: "PoDetailReceipts",
                column: "InventoryLpnId",
                principalTable: "InventoryLpns",
                principalColumn: "Id");
        }

        /// <summary>
        /// Constraints are dropped before the table is renamed back, for the same reason as in Up.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_CycleCounts_InventoryLpns_InventoryLpnId",
                table: "CycleCounts");

            migrationBuilder.DropForeignKey(
                name: "FK_Inventories_InventoryLpns_InventoryLpnId",
                table: "Inventories");

            migrationBuilder.DropForeignKey(
                name: "FK_InventoryLpns_Locations_LocationId",
                table: "InventoryLpns");

            migrationBuilder.DropForeignKey(
                name: "FK_PoDetailReceipts_InventoryLpns_InventoryLpnId",
                table: "PoDetailReceipts");

            migrationBuilder.DropPrimaryKey(
                name: "PK_InventoryLpns",
                table: "InventoryLpns");

            // Dropping these columns discards any replenishment settings stored since Up ran.
            migrationBuilder.DropColumn(
                name: "AllowPickFromReplenishmentLocation",
                table: "Groups");

            migrationBuilder.DropColumn(
                name: "ReplenBackstockDepletionStrategy",
                table: "AppSettings");

            migrationBuilder.DropColumn(
                name: "ReplenInventoryNeedCalculationType",
                table: "AppSettings");

            // The rename happens after the primary key is dropped, so the key can be recreated
            // under the old name.
            migrationBuilder.RenameTable(
                name: "InventoryLpns",
                newName: "InventoryLpn");

            migrationBuilder.RenameIndex(
                name: "IX_InventoryLpns_LocationId",
                table: "InventoryLpn",
                newName: "IX_InventoryLpn_LocationId");

            migrationBuilder.AddPrimaryKey(
                name: "PK_InventoryLpn",
                table: "InventoryLpn",
                column: "Id");

            // Cascade behavior is restored exactly as before: none on these three foreign keys,
            // and cascade only on the Locations link.
            migrationBuilder.AddForeignKey(
                name: "FK_CycleCounts_InventoryLpn_InventoryLpnId",
                table: "CycleCounts",
                column: "InventoryLpnId",
                principalTable: "InventoryLpn",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Inventories_InventoryLpn_InventoryLpnId",
                table: "Inventories",
                column: "InventoryLpnId",
                principalTable: "InventoryLpn",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_InventoryLpn_Locations_LocationId",
                table: "InventoryLpn",
                column: "LocationId",
                principalTable: "Locations",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_PoDetailReceipts_InventoryLpn_InventoryLpnId",
                table: "PoDetailReceipts",
                column: "InventoryLpnId",
                principalTable: "InventoryLpn",
                principalColumn: "Id");
        }
    }
}
