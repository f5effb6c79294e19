/*
 * Entity Framework Core migration that removes the integration tables. Up drops the foreign key
 * from app connections to definitions first, then the connections table, then the definitions
 * table, so nothing still references a table when it is dropped.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20251028212206_DroppedIntegrationTablesToSimplifyNextMigration")]
    public partial class DroppedIntegrationTablesToSimplifyNextMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Removing this constraint first means the definitions table is no longer referenced
            // when it is dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_IntegrationAppConnections_IntegrationDefinitions_IntegrationDefinitionId",
                table: "IntegrationAppConnections");

            // Any rows stored in this table are lost.
            migrationBuilder.DropTable(
                name: "IntegrationAppConnections");

            // Dropped last, after the table that pointed at it is gone.
            migrationBuilder.DropTable(
                name: "IntegrationDefinitions");
        }
    }
}
