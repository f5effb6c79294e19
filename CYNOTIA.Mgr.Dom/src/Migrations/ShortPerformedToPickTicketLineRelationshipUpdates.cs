/*
 * Reshapes the schema by removing the shorted-quantity integer from PickTicketLineShorts and
 * linking each row of PickTicketLineShortsPerformed to a pick ticket line through a nullable,
 * indexed foreign key. Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260615220619_ShortPerformedToPickTicketLineRelationshipUpdates")]
    public partial class ShortPerformedToPickTicketLineRelationshipUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "ShortedQuantity",
                table: "PickTicketLineShorts");

            // Nullable, so existing performed-short rows stay valid without a line being assigned.
            migrationBuilder.AddColumn<Guid>(
                name: "PickTicketLineId",
                table: "PickTicketLineShortsPerformed",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLineShortsPerformed_PickTicketLineId",
                table: "PickTicketLineShortsPerformed",
                column: "PickTicketLineId");

            // NoAction makes the database reject deleting a pick ticket line that performed shorts
            // still reference, instead of cascading or nulling.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLineShortsPerformed_PickTicketLines_PickTicketLineId",
                table: "PickTicketLineShortsPerformed",
                column: "PickTicketLineId",
                principalTable: "PickTicketLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and index go first, because the column they depend on cannot be
            // dropped while they exist.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLineShortsPerformed_PickTicketLines_PickTicketLineId",
                table: "PickTicketLineShortsPerformed");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketLineShortsPerformed_PickTicketLineId",
                table: "PickTicketLineShortsPerformed");

            migrationBuilder.DropColumn(
                name: "PickTicketLineId",
                table: "PickTicketLineShortsPerformed");

            // Non-null with default 0, so every existing row gets 0 rather than its earlier
            // quantity.
            migrationBuilder.AddColumn<int>(
                name: "ShortedQuantity",
                table: "PickTicketLineShorts",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
