/*
 * Adds a nullable DeviceId text column to the Packs table with a non-unique index, and removes
 * both on rollback, with Down undoing Up's steps in reverse order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260609203130_AddDeviceIdToPack")]
    /// <inheritdoc />
    public partial class AddDeviceIdToPack : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Packs rows simply get null and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "DeviceId",
                table: "Packs",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);

            // Not unique, so many packs may share a DeviceId or leave it null.
            migrationBuilder.CreateIndex(
                name: "IX_Packs_DeviceId",
                table: "Packs",
                column: "DeviceId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index must go first, because SQL Server refuses to drop a column that an index
            // still uses.
            migrationBuilder.DropIndex(
                name: "IX_Packs_DeviceId",
                table: "Packs");

            migrationBuilder.DropColumn(
                name: "DeviceId",
                table: "Packs");
        }
    }
}
