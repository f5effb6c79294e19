/*
 * Adds an optional link from each shipping package to a shipping package template, as an EF Core
 * migration on SQL Server types. Up adds the nullable column, indexes it and constrains it to
 * template ids, and Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations {

    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(CYNOTIA.Mgr.Dom.ManagerContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260701215523_AddedShippingPackageTemplateToShippingPackage")]
    /// <inheritdoc />
    public partial class AddedShippingPackageTemplateToShippingPackage : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing package rows get null and need no default value; the SetNull
            // delete rule below also depends on it.
            migrationBuilder.AddColumn<Guid>(
                name: "ShippingPackageTemplateId",
                table: "ShippingPackages",
                type: "uniqueidentifier",
                nullable: true);

            // Indexes the new column so packages can be found by template without a table scan.
            migrationBuilder.CreateIndex(
                name: "IX_ShippingPackages_ShippingPackageTemplateId",
                table: "ShippingPackages",
                column: "ShippingPackageTemplateId");

            // Deleting a template clears this column on the packages that reference it, rather
            // than deleting those packages or blocking the delete.
            migrationBuilder.AddForeignKey(
                name: "FK_ShippingPackages_ShippingPackageTemplates_ShippingPackageTemplateId",
                table: "ShippingPackages",
                column: "ShippingPackageTemplateId",
                principalTable: "ShippingPackageTemplates",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and the index both depend on the column, so they are dropped before
            // it.
            migrationBuilder.DropForeignKey(
                name: "FK_ShippingPackages_ShippingPackageTemplates_ShippingPackageTemplateId",
                table: "ShippingPackages");

            migrationBuilder.DropIndex(
                name: "IX_ShippingPackages_ShippingPackageTemplateId",
                table: "ShippingPackages");

            // Any template links stored in this column are lost when it is dropped.
            migrationBuilder.DropColumn(
                name: "ShippingPackageTemplateId",
                table: "ShippingPackages");
        }
    }
}
