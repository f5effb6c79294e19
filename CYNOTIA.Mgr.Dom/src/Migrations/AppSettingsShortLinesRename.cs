/*
 * Renames one AppSettings column when the database migrates forward, and renames it back on
 * rollback, for the schema of ManagerContext.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <summary>
    /// Rename AppSettings.ShortLinesToNewFulfillment -> ShortLinesToNewPickTicket.
    /// </summary>
    [DbContext(typeof(ManagerContext))]
    [Migration("20260527222009_AppSettingsShortLinesRename")]
    public partial class AppSettingsShortLinesRename : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename instead of a drop and re-add keeps the value already stored in each row.
            migrationBuilder.RenameColumn(
                name: "ShortLinesToNewFulfillment",
                table: "AppSettings",
                newName: "ShortLinesToNewPickTicket");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Swaps the names used in Up exactly, so rolling back restores the column's earlier
            // name.
            migrationBuilder.RenameColumn(
                name: "ShortLinesToNewPickTicket",
                table: "AppSettings",
                newName: "ShortLinesToNewFulfillment");
        }
    }
}
