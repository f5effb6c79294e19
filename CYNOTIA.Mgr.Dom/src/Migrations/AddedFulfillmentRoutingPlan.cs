/*
 * Reverts a schema change by removing the fulfillment routing plan tables and the order and
 * pick-ticket columns that linked to them, then renaming ZoneCategories back to ZoneCategory.
 * Steps run in dependency order: constraints and indexes come off before the tables, keys and
 * columns they rest on, and the foreign keys are rebuilt last against the renamed table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class AddedFulfillmentRoutingPlan : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Constraints that point at the ZoneCategories key are removed first, since that
            // primary key cannot be dropped while foreign keys still depend on it.
            migrationBuilder.DropForeignKey(
                name: "FK_AllocationZonePreferences_ZoneCategories_ZoneCategoryId",
                table: "AllocationZonePreferences");

            // Removing this constraint first means Orders no longer references the entries table
            // when that table is dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Orders_FulfillmentRoutingPlanEntries_OriginatingPlanEntryId",
                table: "Orders");

            migrationBuilder.DropForeignKey(
                name: "FK_ZoneZoneCategory_ZoneCategories_CategoriesId",
                table: "ZoneZoneCategory");

            migrationBuilder.DropTable(
                name: "FulfillmentRoutingPlanEntries");

            migrationBuilder.DropTable(
                name: "FulfillmentRoutingPlans");

            // The index covers OriginatingPlanEntryId, so it is dropped before that column.
            migrationBuilder.DropIndex(
                name: "IX_Orders_OriginatingPlanEntryId",
                table: "Orders");

            // The key is dropped before the rename so it can be re-created under a name that
            // matches the renamed table.
            migrationBuilder.DropPrimaryKey(
                name: "PK_ZoneCategories",
                table: "ZoneCategories");

            migrationBuilder.DropColumn(
                name: "FulfillmentRoutingPlanEntryId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "OriginatingPlanEntryId",
                table: "Orders");

            migrationBuilder.RenameTable(
                name: "ZoneCategories",
                newName: "ZoneCategory");

            migrationBuilder.AddPrimaryKey(
                name: "PK_ZoneCategory",
                table: "ZoneCategory",
                column: "Id");

            // Both foreign keys are added only after the new primary key exists, because they
            // reference ZoneCategory.Id. With cascade, deleting a category also deletes the rows
            // that point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_AllocationZonePreferences_ZoneCategory_ZoneCategoryId",
                table: "AllocationZonePreferences",
                column: "ZoneCategoryId",
                principalTable: "ZoneCategory",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_ZoneZoneCategory_ZoneCategory_CategoriesId",
                table: "ZoneZoneCategory",
                column: "CategoriesId",
                principalTable: "ZoneCategory",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
