/*
 * Adds an optional link from each order record to a client row. Up creates a nullable integer
 * column, indexes it and ties it to the client key, and Down removes those three pieces in reverse
 * order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    [DbContext(typeof(ManagerContext))]
    [Migration("20250530020744_ClientOnOrderRecord")]
    public partial class ClientOnOrderRecord : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The column is nullable so existing order rows stay valid without a client when it is
            // added.
            migrationBuilder.AddColumn<int>(
                name: "ClientId",
                table: "OrderRecords",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_OrderRecords_ClientId",
                table: "OrderRecords",
                column: "ClientId");

            // With NoAction, deleting a client that order records still reference is refused by
            // the database instead of cascading or nulling.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderRecords_Clients_ClientId",
                table: "OrderRecords",
                column: "ClientId",
                principalTable: "Clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The key constraint is dropped first because the column it uses cannot be removed
            // while the constraint exists.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderRecords_Clients_ClientId",
                table: "OrderRecords");

            migrationBuilder.DropIndex(
                name: "IX_OrderRecords_ClientId",
                table: "OrderRecords");

            // Dropping the column discards every client link stored since Up ran.
            migrationBuilder.DropColumn(
                name: "ClientId",
                table: "OrderRecords");
        }
    }
}
