/*
 * Adds a boolean column AllowLotAssignmentAtPick to UserGroupPickingSettings and removes it again
 * when reverted; Entity Framework Core runs Up when applying the migration and Down when rolling
 * it back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260824214348_AddAllowLotAssignmentAtPickToUserGroupPickingSettings")]
    public partial class AddAllowLotAssignmentAtPickToUserGroupPickingSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable with a default of false, so existing rows get false and
            // the column can be added to a populated table.
            migrationBuilder.AddColumn<bool>(
                name: "AllowLotAssignmentAtPick",
                table: "UserGroupPickingSettings",
                type: "bit",
                nullable: false,
                defaultValue: false,
                comment: "Allow assignment of lots by the picker at time of picking"
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored values, so reapplying Up resets every row to
            // false.
            migrationBuilder.DropColumn(name: "AllowLotAssignmentAtPick", table: "UserGroupPickingSettings");
        }
    }
}
