/*
 * Rolls this migration back by dropping the four AMR tables: robots, tasks, task blocks and
 * waypoints.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class AddedAmrDefinitions : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each DropTable removes the whole table along with its rows, so rolling back loses
            // any stored AMR data.
            migrationBuilder.DropTable(
                name: "Amrs");

            migrationBuilder.DropTable(
                name: "AmrTaskBlocks");

            migrationBuilder.DropTable(
                name: "AmrTasks");

            migrationBuilder.DropTable(
                name: "AmrWaypoints");
        }
    }
}
