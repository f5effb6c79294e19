/*
 * Adds an optional link from each pack row to a device row. Up adds a nullable integer DeviceId
 * column to Packs, indexes it and makes it a foreign key to Devices.Id; Down undoes the three
 * steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260609203130_AddDeviceIdToPack")]
    public partial class AddDeviceIdToPack : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Packs rows stay valid and hold null until a device is
            // assigned.
            migrationBuilder.AddColumn<int>(
                name: "DeviceId",
                table: "Packs",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Packs_DeviceId",
                table: "Packs",
                column: "DeviceId");

            // No onDelete argument is given, so the library's default referential action applies.
            migrationBuilder.AddForeignKey(
                name: "FK_Packs_Devices_DeviceId",
                table: "Packs",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first, since the column cannot be dropped while a foreign key
            // still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Packs_Devices_DeviceId",
                table: "Packs");

            migrationBuilder.DropIndex(
                name: "IX_Packs_DeviceId",
                table: "Packs");

            // Any device links stored in packs are lost here.
            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "Packs");
        }
    }
}
