/*
 * Changes the key of OrderRecordLines from an int identity to a GUID and re-creates the two
 * referencing columns to match. Up and Down follow the same order. First they remove the foreign
 * keys, indexes and referencing columns. Then they replace the primary key column and rebuild the
 * columns, indexes and foreign keys on top of it. Down brings back int columns and an identity
 * key, so both directions leave the two child tables pointing at OrderRecordLines.Id by the same
 * constraint and index names.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260108210301_SwitchedOrderRecordLineIdToGuid")]
    public partial class SwitchedOrderRecordLineIdToGuid : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign keys go first, because SQL Server will not drop the referenced primary
            // key or the indexed columns while constraints still depend on them.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderDetails_OrderRecordLines_OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropIndex(
                name: "IX_OrderDetails_OrderRecordLineId",
                table: "OrderDetails");

            // The referencing columns are dropped rather than altered, because an int column
            // cannot become uniqueidentifier in place. Their old int values are not carried into
            // the GUID columns added later.
            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderDetails");

            // The primary key constraint has to go before its Id column can be dropped. It could
            // not be dropped before the two foreign keys above were removed.
            migrationBuilder.DropPrimaryKey(
                name: "PK_OrderRecordLines",
                table: "OrderRecordLines");

            // The Id column is dropped and re-added because a key column cannot change its type in
            // place.
            migrationBuilder.DropColumn(
                name: "Id",
                table: "OrderRecordLines");

            // NEWID() gives every existing row its own GUID when the column is added. That lets
            // the primary key below be created on a table that already holds data.
            migrationBuilder.AddColumn<Guid>(
                name: "Id",
                table: "OrderRecordLines",
                type: "uniqueidentifier",
                nullable: false,
                defaultValueSql: "NEWID()");

            // The primary key keeps its old constraint name, so Down can drop it by the same name.
            migrationBuilder.AddPrimaryKey(
                name: "PK_OrderRecordLines",
                table: "OrderRecordLines",
                column: "Id");

            // This column is non-nullable, and adding it to a table with rows needs a default
            // value to fill them.
            migrationBuilder.AddColumn<Guid>(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // This column is nullable and has no default, so existing OrderDetails rows start with
            // no link to a line.
            migrationBuilder.AddColumn<Guid>(
                name: "OrderRecordLineId",
                table: "OrderDetails",
                type: "uniqueidentifier",
                nullable: true);

            // The indexes are rebuilt before the foreign keys and keep the names Down drops.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                column: "OrderRecordLineId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderDetails_OrderRecordLineId",
                table: "OrderDetails",
                column: "OrderRecordLineId");

            // Cascade means that deleting an OrderRecordLines row also deletes the
            // OrderFulfillmentLineShorts rows that point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                column: "OrderRecordLineId",
                principalTable: "OrderRecordLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // With no onDelete given, the action is NoAction. The database then refuses to delete
            // a line that OrderDetails rows still reference, unless those references are cleared
            // first.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderDetails_OrderRecordLines_OrderRecordLineId",
                table: "OrderDetails",
                column: "OrderRecordLineId",
                principalTable: "OrderRecordLines",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up step for step: constraints and indexes go first, then the GUID columns,
            // then the GUID key.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderDetails_OrderRecordLines_OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropIndex(
                name: "IX_OrderDetails_OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts");

            migrationBuilder.DropColumn(
                name: "OrderRecordLineId",
                table: "OrderDetails");

            migrationBuilder.DropPrimaryKey(
                name: "PK_OrderRecordLines",
                table: "OrderRecordLines");

            migrationBuilder.DropColumn(
                name: "Id",
                table: "OrderRecordLines");

            // The identity annotation makes SQL Server number rows from 1 in steps of 1. Rows
            // already in the table are numbered when the column is added, so the primary key below
            // can be created.
            migrationBuilder.AddColumn<int>(
                name: "Id",
                table: "OrderRecordLines",
                type: "int",
                nullable: false,
                defaultValue: 0)
                .Annotation("SqlServer:Identity", "1, 1");

            // Recreates the key under the same name that Up drops and adds, so the two directions
            // can be applied one after the other.
            migrationBuilder.AddPrimaryKey(
                name: "PK_OrderRecordLines",
                table: "OrderRecordLines",
                column: "Id");

            // This column is non-nullable with a default of 0 for existing rows, which mirrors the
            // GUID column Up adds.
            migrationBuilder.AddColumn<int>(
                name: "OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "OrderRecordLineId",
                table: "OrderDetails",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShorts_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                column: "OrderRecordLineId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderDetails_OrderRecordLineId",
                table: "OrderDetails",
                column: "OrderRecordLineId");

            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLineShorts_OrderRecordLines_OrderRecordLineId",
                table: "OrderFulfillmentLineShorts",
                column: "OrderRecordLineId",
                principalTable: "OrderRecordLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Like the Up version, this constraint sets no delete action. Only the
            // fulfillment-shorts link cascades.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderDetails_OrderRecordLines_OrderRecordLineId",
                table: "OrderDetails",
                column: "OrderRecordLineId",
                principalTable: "OrderRecordLines",
                principalColumn: "Id");
        }
    }
}
