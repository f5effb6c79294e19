/*
 * An Entity Framework Core migration that adds a nullable datetime2 column, PickingCompletedUtc,
 * to the Mgr.Order table, and removes it again when rolled back, so Up and Down mirror each other.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable CS0219 // Local should be declared as constant or compile time value

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260716211334_AddedPickingCompletedUtcToOrder")]
    public partial class AddedPickingCompletedUtcToOrder : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows can take NULL and need no default
            // value.
            migrationBuilder.AddColumn<DateTime>(
                name: "PickingCompletedUtc",
                schema: "Mgr",
                table: "Order",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored values, so applying Up again brings back an
            // empty column.
            migrationBuilder.DropColumn(
                name: "PickingCompletedUtc",
                schema: "Mgr",
                table: "Order");
        }
    }
}
