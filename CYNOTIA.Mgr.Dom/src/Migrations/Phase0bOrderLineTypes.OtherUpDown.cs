/*
 * Extends Sales.OrderLines so a line can point at a parent line in the same table and carry a
 * serial sequence and an integer type. Up adds the three columns, then the filtered unique index
 * and the self-referencing foreign key that use them. Down removes the same objects in reverse
 * order, constraints before columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class Phase0bOrderLineTypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows and top-level lines need no parent.
            migrationBuilder.AddColumn<Guid>(
                name: "ParentOrderLineId",
                schema: "Sales",
                table: "OrderLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "SerialSequence",
                schema: "Sales",
                table: "OrderLines",
                type: "int",
                nullable: true);

            // Non-null, so defaultValue sets every existing row to 0.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                schema: "Sales",
                table: "OrderLines",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Among rows that have a parent, no two may share OrderId, parent and SerialSequence.
            // Two children of one parent in one order cannot both hold sequence 1. SQL Server
            // treats NULLs as equal here, so two such children both lacking a sequence also clash.
            migrationBuilder.CreateIndex(
                name: "IX_OrderLines_OrderId_ParentOrderLineId_SerialSequence",
                schema: "Sales",
                table: "OrderLines",
                columns: new[] { "OrderId", "ParentOrderLineId", "SerialSequence" },
                unique: true,
                filter: "[ParentOrderLineId] IS NOT NULL");

            // Deleting a parent line keeps its children but clears their ParentOrderLineId, which
            // drops them out of the filtered index.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderLines_OrderLines_ParentOrderLineId",
                schema: "Sales",
                table: "OrderLines",
                column: "ParentOrderLineId",
                principalSchema: "Sales",
                principalTable: "OrderLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and index depend on the columns, so they must be dropped first.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderLines_OrderLines_ParentOrderLineId",
                schema: "Sales",
                table: "OrderLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderLines_OrderId_ParentOrderLineId_SerialSequence",
                schema: "Sales",
                table: "OrderLines");

            // Dropping these columns discards their stored values.
            migrationBuilder.DropColumn(
                name: "ParentOrderLineId",
                schema: "Sales",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "SerialSequence",
                schema: "Sales",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "Type",
                schema: "Sales",
                table: "OrderLines");
        }
    }
}
