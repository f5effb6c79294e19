/*
 * Entity Framework Core migration that links each Pick to an optional Device. Up adds a nullable
 * DeviceId column to Picks, indexes it and ties it by foreign key to Devices.Id. Down undoes these
 * steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260609195030_AddDeviceIdToPick")]
    public partial class AddDeviceIdToPick : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so that existing Picks rows stay valid with no device set and
            // no default value is needed.
            migrationBuilder.AddColumn<int>(
                name: "DeviceId",
                table: "Picks",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Picks_DeviceId",
                table: "Picks",
                column: "DeviceId");

            migrationBuilder.AddForeignKey(
                name: "FK_Picks_Devices_DeviceId",
                table: "Picks",
                column: "DeviceId",
                principalTable: "Devices",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first, because it depends on the column that is removed
            // below.
            migrationBuilder.DropForeignKey(
                name: "FK_Picks_Devices_DeviceId",
                table: "Picks");

            migrationBuilder.DropIndex(
                name: "IX_Picks_DeviceId",
                table: "Picks");

            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "Picks");
        }
    }
}
