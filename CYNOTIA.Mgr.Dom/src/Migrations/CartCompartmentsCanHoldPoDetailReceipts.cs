/*
 * Adds an optional link from each purchase-order detail receipt to a cart compartment, as an EF
 * Core migration. Up adds a nullable int column to PoDetailReceipts, indexes it, and makes it a
 * foreign key to CartCompartments.Id. Down undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20240829135349_CartCompartmentsCanHoldPoDetailReceipts")]
    public partial class CartCompartmentsCanHoldPoDetailReceipts : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing receipt rows stay valid and start with no compartment.
            migrationBuilder.AddColumn<int>(
                name: "ReceivedCartCompartmentId",
                table: "PoDetailReceipts",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_PoDetailReceipts_ReceivedCartCompartmentId",
                table: "PoDetailReceipts",
                column: "ReceivedCartCompartmentId");

            // No onDelete action is given, so deleting a compartment is not cascaded to its
            // receipts.
            migrationBuilder.AddForeignKey(
                name: "FK_PoDetailReceipts_CartCompartments_ReceivedCartCompartmentId",
                table: "PoDetailReceipts",
                column: "ReceivedCartCompartmentId",
                principalTable: "CartCompartments",
                principalColumn: "Id");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first because it depends on the column, then the index, then
            // the column itself.
            migrationBuilder.DropForeignKey(
                name: "FK_PoDetailReceipts_CartCompartments_ReceivedCartCompartmentId",
                table: "PoDetailReceipts");

            migrationBuilder.DropIndex(
                name: "IX_PoDetailReceipts_ReceivedCartCompartmentId",
                table: "PoDetailReceipts");

            migrationBuilder.DropColumn(
                name: "ReceivedCartCompartmentId",
                table: "PoDetailReceipts");
        }
    }
}
