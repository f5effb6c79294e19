/*
 * Rolls back this schema migration by dropping the integration app connection and integration
 * definition tables, connections first.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class AddedInitialIntegrationDefinitionStructure : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes all its rows, so this rollback discards any stored
            // integration data.
            migrationBuilder.DropTable(
                name: "IntegrationAppConnections");

            migrationBuilder.DropTable(
                name: "IntegrationDefinitions");
        }
    }
}
