/*
 * Switches the primary key of OrderRecords from an int identity to a uniqueidentifier filled by
 * NEWID(), and rebuilds the two columns that point at it: the nullable OrderHeaders.RecordId and
 * the required OrderRecordLines.OrderRecordId. The old int values cannot be turned into Guids in
 * place, so Up first empties the links and deletes every record line. It then removes the foreign
 * keys, indexes, referencing columns, primary key and Id column in that order, and re-adds them in
 * reverse order with Guid types. Down repeats the same teardown and rebuild with int types, and
 * links between headers and records are not carried across in either direction.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260105182611_OrderRecordUniqueId")]
    public partial class OrderRecordUniqueId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Clear foreign key references before changing keys
            migrationBuilder.Sql("UPDATE OrderHeaders SET RecordId = NULL WHERE RecordId IS NOT NULL");
            // Nulls the OrderDetails references first, so that no OrderDetails row still holds the
            // id of a line removed by the next statement.
            migrationBuilder.Sql("UPDATE OrderDetails SET OrderRecordLineId = NULL WHERE OrderRecordLineId IS NOT NULL");
            // Emptying the table is what lets OrderRecordId be re-added below as non-nullable: no
            // existing row is left to take the default value before the foreign key is recreated.
            migrationBuilder.Sql("DELETE FROM OrderRecordLines");

            // Drop foreign keys
            migrationBuilder.DropForeignKey(
                name: "FK_OrderRecordLines_OrderRecords_OrderRecordId",
                table: "OrderRecordLines");

            // Both foreign keys must be gone before PK_OrderRecords is dropped, because SQL Server
            // refuses to drop a primary key that a foreign key still references.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderHeaders_OrderRecords_RecordId",
                table: "OrderHeaders");

            // Drop indexes
            migrationBuilder.DropIndex(
                name: "IX_OrderRecordLines_OrderRecordId",
                table: "OrderRecordLines");

            // SQL Server will not drop a column that an index depends on, so both indexes are
            // removed before the columns below.
            migrationBuilder.DropIndex(
                name: "IX_OrderHeaders_RecordId",
                table: "OrderHeaders");

            // Drop existing FK columns
            migrationBuilder.DropColumn(
                name: "OrderRecordId",
                table: "OrderRecordLines");

            // From here on nothing references OrderRecords.Id, so its key and column can be
            // replaced.
            migrationBuilder.DropColumn(
                name: "RecordId",
                table: "OrderHeaders");

            // 🔴 CRITICAL: Drop PK BEFORE dropping Id
            migrationBuilder.DropPrimaryKey(
                name: "PK_OrderRecords",
                table: "OrderRecords");

            // Drop old Id
            migrationBuilder.DropColumn(
                name: "Id",
                table: "OrderRecords");

            // Add new Id as Guid
            migrationBuilder.AddColumn<Guid>(
                name: "Id",
                table: "OrderRecords",
                type: "uniqueidentifier",
                nullable: false,
                defaultValueSql: "NEWID()");

            // Recreate PK
            migrationBuilder.AddPrimaryKey(
                name: "PK_OrderRecords",
                table: "OrderRecords",
                column: "Id");

            // Recreate FK columns as Guid
            migrationBuilder.AddColumn<Guid>(
                name: "RecordId",
                table: "OrderHeaders",
                type: "uniqueidentifier",
                nullable: true);

            // The Guid.Empty default is applied to no existing row, because OrderRecordLines was
            // emptied at the start of Up.
            migrationBuilder.AddColumn<Guid>(
                name: "OrderRecordId",
                table: "OrderRecordLines",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: Guid.Empty);

            // Recreate indexes
            migrationBuilder.CreateIndex(
                name: "IX_OrderHeaders_RecordId",
                table: "OrderHeaders",
                column: "RecordId");

            // The indexes keep the names of the ones dropped earlier, so Down can remove them by
            // the same names.
            migrationBuilder.CreateIndex(
                name: "IX_OrderRecordLines_OrderRecordId",
                table: "OrderRecordLines",
                column: "OrderRecordId");

            // Recreate foreign keys
            migrationBuilder.AddForeignKey(
                name: "FK_OrderHeaders_OrderRecords_RecordId",
                table: "OrderHeaders",
                column: "RecordId",
                principalTable: "OrderRecords",
                principalColumn: "Id");

            // With cascade, deleting a record also deletes its lines. The header key above passes
            // no onDelete, so EF Core uses NoAction, and a header still pointing at a record
            // blocks that record's deletion.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderRecordLines_OrderRecords_OrderRecordId",
                table: "OrderRecordLines",
                column: "OrderRecordId",
                principalTable: "OrderRecords",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drop FKs
            migrationBuilder.DropForeignKey(
                name: "FK_OrderHeaders_OrderRecords_RecordId",
                table: "OrderHeaders");

            // Down reverses Up without the data-clearing SQL. As in Up, the foreign keys are
            // dropped before the primary key they reference.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderRecordLines_OrderRecords_OrderRecordId",
                table: "OrderRecordLines");

            // Drop indexes
            migrationBuilder.DropIndex(
                name: "IX_OrderHeaders_RecordId",
                table: "OrderHeaders");

            // Dropped before their columns for the same index dependency as in Up.
            migrationBuilder.DropIndex(
                name: "IX_OrderRecordLines_OrderRecordId",
                table: "OrderRecordLines");

            // Drop new FK columns
            migrationBuilder.DropColumn(
                name: "OrderRecordId",
                table: "OrderRecordLines");

            // Dropping these columns discards every Guid link. The restored Id below is an
            // identity seeded at 1 with step 1, so existing records get new numbers unrelated to
            // the earlier ones.
            migrationBuilder.DropColumn(
                name: "RecordId",
                table: "OrderHeaders");

            // Drop PK on Guid
            migrationBuilder.DropPrimaryKey(
                name: "PK_OrderRecords",
                table: "OrderRecords");

            // Drop Guid Id
            migrationBuilder.DropColumn(
                name: "Id",
                table: "OrderRecords");

            // Restore int Id
            migrationBuilder.AddColumn<int>(
                name: "Id",
                table: "OrderRecords",
                type: "int",
                nullable: false,
                defaultValue: 0)
                .Annotation("SqlServer:Identity", "1, 1");

            // Recreate int PK
            migrationBuilder.AddPrimaryKey(
                name: "PK_OrderRecords",
                table: "OrderRecords",
                column: "Id");

            // Recreate int FK columns
            migrationBuilder.AddColumn<int>(
                name: "RecordId",
                table: "OrderHeaders",
                type: "int",
                nullable: true);

            // Each existing line row receives 0 here, while the header column starts as null for
            // every row.
            migrationBuilder.AddColumn<int>(
                name: "OrderRecordId",
                table: "OrderRecordLines",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Recreate indexes
            migrationBuilder.CreateIndex(
                name: "IX_OrderHeaders_RecordId",
                table: "OrderHeaders",
                column: "RecordId");

            // Recreated under the same names used throughout both methods.
            migrationBuilder.CreateIndex(
                name: "IX_OrderRecordLines_OrderRecordId",
                table: "OrderRecordLines",
                column: "OrderRecordId");

            // Recreate FKs
            migrationBuilder.AddForeignKey(
                name: "FK_OrderHeaders_OrderRecords_RecordId",
                table: "OrderHeaders",
                column: "RecordId",
                principalTable: "OrderRecords",
                principalColumn: "Id");

            // Restores the cascade delete from record to lines, matching the rule Up sets for the
            // Guid key.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderRecordLines_OrderRecords_OrderRecordId",
                table: "OrderRecordLines",
                column: "OrderRecordId",
                principalTable: "OrderRecords",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
