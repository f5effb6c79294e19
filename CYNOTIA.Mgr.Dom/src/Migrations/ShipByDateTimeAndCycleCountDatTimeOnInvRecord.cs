/*
 * An Entity Framework Core migration that renames the order ship-date column and adds a nullable
 * cycle-count timestamp to inventories, with Down undoing both in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20240522145448_ShipByDateTimeAndCycleCountDatTimeOnInvRecord")]
    public partial class ShipByDateTimeAndCycleCountDatTimeOnInvRecord : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renaming keeps the stored values, so existing order rows keep their dates under the
            // new name.
            migrationBuilder.RenameColumn(
                name: "ShipDateTime",
                table: "OrderHeaders",
                newName: "ShipByDateTime");

            // Nullable, so existing inventory rows need no default and hold null until a value is
            // written.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastCycleCountDateTime",
                table: "Inventories",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any cycle-count timestamps recorded since Up ran.
            migrationBuilder.DropColumn(
                name: "LastCycleCountDateTime",
                table: "Inventories");

            // Renaming back keeps the column's data through the downgrade.
            migrationBuilder.RenameColumn(
                name: "ShipByDateTime",
                table: "OrderHeaders",
                newName: "ShipDateTime");
        }
    }
}
