/*
 * Renames the AuthType column of the IntegrationAppConnections table to Type for ManagerContext's
 * schema, with Down undoing Up so the migration can be applied or reverted.
 */
#nullable disable
using CYNOTIA.Mgr.Dom;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20250707200147_ChangedIntegrationAppConnectionTypeDefinition")]
    public partial class ChangedIntegrationAppConnectionTypeDefinition : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename, not a drop and add, so existing values in the column are kept.
            migrationBuilder.RenameColumn(
                name: "AuthType",
                table: "IntegrationAppConnections",
                newName: "Type");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Mirrors Up with the names swapped, restoring the column to AuthType.
            migrationBuilder.RenameColumn(
                name: "Type",
                table: "IntegrationAppConnections",
                newName: "AuthType");
        }
    }
}
