/*
 * Adds a nullable datetime2 column shipByUtc to table mgrPickTicketsGrid on Up and drops it on
 * Down, so applying and reverting leave the table as it was.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260601162708_AddShipByUtcToPickTicketsGrid")]
    public partial class AddShipByUtcToPickTicketsGrid : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<DateTime>(
                name: "shipByUtc",
                table: "mgrPickTicketsGrid",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it, and reapplying Up does not
            // restore them.
            migrationBuilder.DropColumn(
                name: "shipByUtc",
                table: "mgrPickTicketsGrid");
        }
    }
}
