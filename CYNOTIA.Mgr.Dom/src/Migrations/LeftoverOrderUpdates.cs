/*
 * Renames the OrderHeaders foreign-key column RecordId to OrderRecordId, together with its index
 * and constraint, and Down restores the old names. Both directions drop the constraint first,
 * rename the column and index, then re-create the constraint, so the schema never holds a
 * constraint pointing at a missing column.
 */
#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations {
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ManagerContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20260108174805_LeftoverOrderUpdates")]
    public partial class LeftoverOrderUpdates : Microsoft.EntityFrameworkCore.Migrations.Migration {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder) {
            // The constraint names the old column, so it is removed before the rename and
            // re-created afterwards under a matching name.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderHeaders_OrderRecords_RecordId",
                table: "OrderHeaders");

            // A rename keeps existing header rows and their links intact, unlike dropping and
            // adding a column.
            migrationBuilder.RenameColumn(
                name: "RecordId",
                table: "OrderHeaders",
                newName: "OrderRecordId");

            // Renaming the index keeps its name in EF Core's IX_{table}_{column} pattern for the
            // new column.
            migrationBuilder.RenameIndex(
                name: "IX_OrderHeaders_RecordId",
                table: "OrderHeaders",
                newName: "IX_OrderHeaders_OrderRecordId");

            // With NoAction, the database refuses to delete an OrderRecords row that a header
            // still references.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderHeaders_OrderRecords_OrderRecordId",
                table: "OrderHeaders",
                column: "OrderRecordId",
                principalTable: "OrderRecords",
                principalColumn: "Id",
                onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder) {
            // Runs the same four steps in the same order with the names swapped.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderHeaders_OrderRecords_OrderRecordId",
                table: "OrderHeaders");

            migrationBuilder.RenameColumn(
                name: "OrderRecordId",
                table: "OrderHeaders",
                newName: "RecordId");

            migrationBuilder.RenameIndex(
                name: "IX_OrderHeaders_OrderRecordId",
                table: "OrderHeaders",
                newName: "IX_OrderHeaders_RecordId");

            migrationBuilder.AddForeignKey(
                name: "FK_OrderHeaders_OrderRecords_RecordId",
                table: "OrderHeaders",
                column: "RecordId",
                principalTable: "OrderRecords",
                principalColumn: "Id",
                onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.NoAction);
        }
    }
}
