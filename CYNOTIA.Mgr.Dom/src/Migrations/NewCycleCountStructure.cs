/*
 * Reverting this migration drops two cycle-count tables, first CycleCountTasks and then
 * CycleCountsPerformed, and deletes any rows they hold.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class NewCycleCountStructure : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CycleCountTasks");

            // Runs after the CycleCountTasks drop, in the order the calls are written.
            migrationBuilder.DropTable(
                name: "CycleCountsPerformed");
        }
    }
}
