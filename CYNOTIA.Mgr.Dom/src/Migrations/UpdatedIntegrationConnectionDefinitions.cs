/*
 * Rolls the database back from this migration by dropping the three integration tables, one after
 * another, when Entity Framework migrates below it.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class UpdatedIntegrationConnectionDefinitions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also deletes every row in it, so a rollback loses all stored
            // integration data.
            migrationBuilder.DropTable(
                name: "IntegrationAppConnections");

            migrationBuilder.DropTable(
                name: "IntegrationDataConnections");

            migrationBuilder.DropTable(
                name: "IntegrationDefinitions");
        }
    }
}
