/*
 * Applies an Entity Framework Core schema change that links short records to order record lines
 * one-to-one. Up adds a nullable ShortId to OrderRecordLines and a required OrderRecordLineId to
 * OrderFulfillmentLineShorts, then indexes and constrains that column. Down removes the same
 * objects in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20251217021329_MoreShortPickUpdates")]
    public partial class MoreShortPickUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing order record lines stay valid with no value.
            migrationBuilder.AddColumn<Guid>(
                name: "ShortId",
                table: "OrderRecordLines",
                type: "uniqueidentifier",
                nullable: true);

            // Non-nullable, so any existing short rows are filled with 0.
            migrationBuilder.AddColumn<int>(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The unique index allows at most one short row per order record line.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                column: "OrderRecordLineId",
                unique: true);

            // Cascade means deleting an order record line also deletes its short row.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                column: "OrderRecordLineId",
                principalTable: "OrderRecordLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped first because it depends on the column dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropColumn(
                name: "ShortId",
                table: "OrderRecordLines");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");
        }
    }
}
