/*
 * Rolls back this schema migration by dropping two tables, which deletes every row stored in them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260729224333_AreaZoneMappingAndLocationSnapshot")]
    public partial class AreaZoneMappingAndLocationSnapshot : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // A dropped table's data is not kept, so rolling back loses all stored area-zone
            // mappings.
            migrationBuilder.DropTable(
                name: "AreaZoneMappings");

            // Snapshot rows are lost in the same way.
            migrationBuilder.DropTable(
                name: "LocationTransitionSnapshots");
        }
    }
}
