/*
 * Undoes the Lpns schema step by removing the Inventories-to-Lpns foreign key, the Lpns table, and
 * then the LpnId index and column on Inventories.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class IntroducedInitialLpnStructure : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This runs first because the Lpns table cannot be dropped while this constraint still
            // references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Inventories_Lpns_LpnId",
                table: "Inventories");

            migrationBuilder.DropTable(
                name: "Lpns");

            // The index is dropped before the LpnId column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Inventories_LpnId",
                table: "Inventories");

            migrationBuilder.DropColumn(
                name: "LpnId",
                table: "Inventories");
        }
    }
}
