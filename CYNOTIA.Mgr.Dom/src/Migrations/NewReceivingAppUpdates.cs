/*
 * Changes the schema: Up adds a nullable item link to Locations with its index and foreign key,
 * plus required columns on UserGroups and CartTypes; Down removes them in reverse dependency
 * order, dropping the constraint and index before the columns beneath them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240729135220_NewReceivingAppUpdates")]
    public partial class NewReceivingAppUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Required column, so existing UserGroups rows are filled with the default text "{}"
            // rather than null.
            migrationBuilder.AddColumn<string>(
                name: "ReceivingSettings",
                table: "UserGroups",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "{}");

            // Nullable, so existing items start with no preferred putaway location and need no
            // default.
            migrationBuilder.AddColumn<int>(
                name: "PreferredPutawayLocationId",
                table: "ItemMasters",
                type: "int",
                nullable: true);

            // Existing cart types get Purpose 0 as their value.
            migrationBuilder.AddColumn<int>(
                name: "Purpose",
                table: "CartTypes",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_ItemMasters_PreferredPutawayLocationId",
                table: "ItemMasters",
                column: "PreferredPutawayLocationId");

            // Added after the column and its index exist; non-null values must match a Locations
            // Id.
            migrationBuilder.AddForeignKey(
                name: "FK_ItemMasters_Locations_PreferredPutawayLocationId",
                table: "ItemMasters",
                column: "PreferredPutawayLocationId",
                principalTable: "Locations",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key goes first because its column cannot be dropped while the constraint still
            // uses it.
            migrationBuilder.DropForeignKey(
                name: "FK_ItemMasters_Locations_PreferredPutawayLocationId",
                table: "ItemMasters");

            migrationBuilder.DropIndex(
                name: "IX_ItemMasters_PreferredPutawayLocationId",
                table: "ItemMasters");

            migrationBuilder.DropColumn(
                name: "ReceivingSettings",
                table: "UserGroups");

            migrationBuilder.DropColumn(
                name: "PreferredPutawayLocationId",
                table: "ItemMasters");

            migrationBuilder.DropColumn(
                name: "Purpose",
                table: "CartTypes");
        }
    }
}
