/*
 * Adds an optional reference from each user row to a facility: a nullable column, an index on it,
 * and a foreign key to the facilities table's id that clears itself when that facility is deleted.
 * Down removes the three pieces in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using System;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260415181328_AddUserCurrentFacility")]
    public partial class AddUserCurrentFacility : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing user rows get null and need no default value. The SetNull rule
            // below also needs it.
            migrationBuilder.AddColumn<Guid>(
                name: "CurrentFacilityId",
                table: "Users",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Users_CurrentFacilityId",
                table: "Users",
                column: "CurrentFacilityId");

            // With SetNull, deleting a facility sets this column to null on the matching users and
            // leaves those users in place.
            migrationBuilder.AddForeignKey(
                name: "FK_Users_Facilities_CurrentFacilityId",
                table: "Users",
                column: "CurrentFacilityId",
                principalTable: "Facilities",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and the index both depend on the column, so they are dropped before it.
            migrationBuilder.DropForeignKey(
                name: "FK_Users_Facilities_CurrentFacilityId",
                table: "Users");

            migrationBuilder.DropIndex(
                name: "IX_Users_CurrentFacilityId",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "CurrentFacilityId",
                table: "Users");
        }
    }
}
