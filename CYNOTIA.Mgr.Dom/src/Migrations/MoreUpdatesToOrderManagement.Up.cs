/*
 * Creates two join tables that link order processes many-to-many with order headers and with order
 * records. Each table holds only a pair of required int ids, keyed by the pair and tied by foreign
 * keys to the Id column of the table on each side. Deleting a row on either side removes its link
 * rows through cascading deletes, while the rows it was linked to stay in place.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class MoreUpdatesToOrderManagement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row links one order header to one order process, and neither id may be null, so
            // every link names both ends.
            migrationBuilder.CreateTable(
                name: "OrderHeaderOrderProcess",
                columns: table => new
                {
                    AssociatedOrdersId = table.Column<int>(type: "int", nullable: false),
                    OrderProcessesId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The key spans both ids, so a given header and process can be linked only
                    // once, and inserting the same pair again fails.
                    table.PrimaryKey("PK_OrderHeaderOrderProcess", x => new { x.AssociatedOrdersId, x.OrderProcessesId });
                    // Deleting an order header removes only its link rows here, not the order
                    // processes it was linked to.
                    table.ForeignKey(
                        name: "FK_OrderHeaderOrderProcess_OrderHeaders_AssociatedOrdersId",
                        column: x => x.AssociatedOrdersId,
                        principalTable: "OrderHeaders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrderHeaderOrderProcess_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "OrderProcessOrderRecord",
                columns: table => new
                {
                    AssociatedOrderRecordsId = table.Column<int>(type: "int", nullable: false),
                    OrderProcessesId = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // The same pair rule holds here, so each record and process pair is stored
                    // once.
                    table.PrimaryKey("PK_OrderProcessOrderRecord", x => new { x.AssociatedOrderRecordsId, x.OrderProcessesId });
                    table.ForeignKey(
                        name: "FK_OrderProcessOrderRecord_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting an order record drops its links while the order process rows
                    // remain.
                    table.ForeignKey(
                        name: "FK_OrderProcessOrderRecord_OrderRecords_AssociatedOrderRecordsId",
                        column: x => x.AssociatedOrderRecordsId,
                        principalTable: "OrderRecords",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
