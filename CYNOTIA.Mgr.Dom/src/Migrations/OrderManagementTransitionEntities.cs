/*
 * Rolls back an Entity Framework Core migration: Down drops the AreaMappings and
 * OrderManagementTransitionAttempts tables, removing their schema and every stored row.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using CYNOTIA.Mgr.Dom.Entities;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    public partial class OrderManagementTransitionEntities : Migration
    {
        /// <summary>
        /// Entity Framework Core runs Down when the database is migrated back to a point before
        /// this migration.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "AreaMappings");

            migrationBuilder.DropTable(
                name: "OrderManagementTransitionAttempts");
        }
    }
}
