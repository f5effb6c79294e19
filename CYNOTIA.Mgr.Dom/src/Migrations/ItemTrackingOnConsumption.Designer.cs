using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20260612191806_ItemTrackingOnConsumption")]
    public partial class ItemTrackingOnConsumption : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "ItemMasterId",
                table: "AssemblyConsumptions",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_AssemblyConsumptions_ItemMasterId",
                table: "AssemblyConsumptions",
                column: "ItemMasterId");

            migrationBuilder.AddForeignKey(
                name: "FK_AssemblyConsumptions_ItemMasters_ItemMasterId",
                table: "AssemblyConsumptions",
                column: "ItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_AssemblyConsumptions_ItemMasters_ItemMasterId",
                table: "AssemblyConsumptions");

            migrationBuilder.DropIndex(
                name: "IX_AssemblyConsumptions_ItemMasterId",
                table: "AssemblyConsumptions");

            migrationBuilder.DropColumn(
                name: "ItemMasterId",
                table: "AssemblyConsumptions");
        }
    }
}
