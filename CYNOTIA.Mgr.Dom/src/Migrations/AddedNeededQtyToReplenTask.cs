/*
 * Rolls back a schema change by removing the Conveyors table and two quantity columns from
 * WorkQueueTasks.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class AddedNeededQtyToReplenTask : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes all of its rows.
            migrationBuilder.DropTable(
                name: "Conveyors");

            // Any quantities stored in existing WorkQueueTasks rows are lost with these columns.
            migrationBuilder.DropColumn(
                name: "ManuallySpecifiedNeedQuantity",
                table: "WorkQueueTasks");

            migrationBuilder.DropColumn(
                name: "NeededQuantity",
                table: "WorkQueueTasks");
        }
    }
}
