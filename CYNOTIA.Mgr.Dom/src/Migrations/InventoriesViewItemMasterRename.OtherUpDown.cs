/*
 * Renames the ItemMasterCode column of the InventoriesView table to ShortName when applied, and
 * back when reverted; the attributes tie this migration to ManagerContext and give it its
 * identifier.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ManagerContext))]
    [Migration("20260522154022_InventoriesViewItemMasterRename")]
    public partial class InventoriesViewItemMasterRename : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename keeps the column's existing data and type.
            migrationBuilder.RenameColumn(
                name: "ItemMasterCode",
                table: "InventoriesView",
                newName: "ShortName");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Mirrors Up with the two names swapped, so reverting restores the earlier column
            // name.
            migrationBuilder.RenameColumn(
                name: "ShortName",
                table: "InventoriesView",
                newName: "ItemMasterCode");
        }
    }
}
