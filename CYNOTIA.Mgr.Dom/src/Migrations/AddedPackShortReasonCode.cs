/*
 * Entity Framework Core schema migration that lets rows of
 * PickTicketConsolidationLineShortsPerformed optionally point at a ReasonCodes row: Up adds a
 * nullable column, indexes it and adds the foreign key, and Down removes those three in reverse
 * order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260826030050_AddedPackShortReasonCode")]
    public partial class AddedPackShortReasonCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing rows need no value when the column is added, and so the SetNull
            // delete rule below can store null.
            migrationBuilder.AddColumn<int>(
                name: "ReasonCodeId",
                table: "PickTicketConsolidationLineShortsPerformed",
                type: "int",
                nullable: true);

            // Indexing the foreign key column speeds joins by reason code and the lookup of
            // referencing rows when a reason code is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_PickTicketConsolidationLineShortsPerformed_ReasonCodeId",
                table: "PickTicketConsolidationLineShortsPerformed",
                column: "ReasonCodeId");

            // Deleting a reason code clears ReasonCodeId on the rows that used it instead of
            // blocking the delete or removing those rows.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketConsolidationLineShortsPerformed_ReasonCodes_ReasonCodeId",
                table: "PickTicketConsolidationLineShortsPerformed",
                column: "ReasonCodeId",
                principalTable: "ReasonCodes",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first so the index and column it depends on can then be dropped
            // without a dependency error.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketConsolidationLineShortsPerformed_ReasonCodes_ReasonCodeId",
                table: "PickTicketConsolidationLineShortsPerformed");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketConsolidationLineShortsPerformed_ReasonCodeId",
                table: "PickTicketConsolidationLineShortsPerformed");

            // Dropping the column discards every recorded reason code, so rolling back loses that
            // data.
            migrationBuilder.DropColumn(
                name: "ReasonCodeId",
                table: "PickTicketConsolidationLineShortsPerformed");
        }
    }
}
