/*
 * Entity Framework Core migration that adds two columns to the OrderProcesses table in Up and
 * drops the same two in Down, so rolling back undoes the schema change.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20250623191613_AddedPackingOverrideSettingsToOrderProcess")]
    public partial class AddedPackingOverrideSettingsToOrderProcess : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being non-nullable, the column needs a default so existing rows can be filled; each
            // gets 0.
            migrationBuilder.AddColumn<int>(
                name: "PackingOverrideMode",
                table: "OrderProcesses",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Nullable, so existing rows simply hold null and no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "PackingVisual",
                table: "OrderProcesses",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values already stored in them.
            migrationBuilder.DropColumn(
                name: "PackingOverrideMode",
                table: "OrderProcesses");

            migrationBuilder.DropColumn(
                name: "PackingVisual",
                table: "OrderProcesses");
        }
    }
}
