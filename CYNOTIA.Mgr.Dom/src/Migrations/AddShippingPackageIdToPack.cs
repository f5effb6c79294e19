/*
 * Adds an optional link from each Packs row to a ShippingPackages row as an EF Core migration. Up
 * adds a nullable column, indexes it and then adds the foreign key. Down undoes these steps in
 * reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260803182834_AddShippingPackageIdToPack")]
    public partial class AddShippingPackageIdToPack : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Packs rows get null and need no shipping package.
            migrationBuilder.AddColumn<Guid>(
                name: "ShippingPackageId",
                table: "Packs",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Packs_ShippingPackageId",
                table: "Packs",
                column: "ShippingPackageId");

            // With onDelete left unset, the constraint uses NoAction, so deleting a referenced
            // ShippingPackages row fails while packs still point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Packs_ShippingPackages_ShippingPackageId",
                table: "Packs",
                column: "ShippingPackageId",
                principalTable: "ShippingPackages",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index must go before the column, because SQL Server will not
            // drop a column that a constraint or index still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Packs_ShippingPackages_ShippingPackageId",
                table: "Packs");

            migrationBuilder.DropIndex(
                name: "IX_Packs_ShippingPackageId",
                table: "Packs");

            migrationBuilder.DropColumn(
                name: "ShippingPackageId",
                table: "Packs");
        }
    }
}
