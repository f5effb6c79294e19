/*
 * Creates four join tables that give OrderProcesses many-to-many links to Areas, OrderHeaders,
 * OrderRecords and Zones. Each table holds just the two key columns. Together those columns form a
 * composite primary key, and each is a cascading foreign key to its side. Areas, OrderHeaders,
 * OrderRecords, Zones and OrderProcesses must already exist when this runs, or creating the
 * foreign keys fails.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class SignificantUpdatesToOrderManagement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each row links one Area, by its AreaRestrictionsId, to one OrderProcess.
            // nvarchar(450) keeps each key column within SQL Server's 900-byte index key limit, so
            // the column can be part of a primary key.
            migrationBuilder.CreateTable(
                name: "AreaOrderProcess",
                columns: table => new
                {
                    AreaRestrictionsId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    OrderProcessesId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key stops the same Area and OrderProcess pair from being
                    // stored twice. Because AreaRestrictionsId leads the key, the key's index
                    // helps lookups by area but not lookups by process alone.
                    table.PrimaryKey("PK_AreaOrderProcess", x => new { x.AreaRestrictionsId, x.OrderProcessesId });
                    // Cascade means deleting an Area removes only its link rows here, and the
                    // OrderProcesses it was linked to stay.
                    table.ForeignKey(
                        name: "FK_AreaOrderProcess_Areas_AreaRestrictionsId",
                        column: x => x.AreaRestrictionsId,
                        principalTable: "Areas",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_AreaOrderProcess_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row links one OrderHeader, by its AssociatedOrdersId, to one OrderProcess. It
            // follows the same two-column pattern as the area table.
            migrationBuilder.CreateTable(
                name: "OrderHeaderOrderProcess",
                columns: table => new
                {
                    AssociatedOrdersId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    OrderProcessesId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // A duplicate header and process pair is rejected by this key. The key leads
                    // with the header id.
                    table.PrimaryKey("PK_OrderHeaderOrderProcess", x => new { x.AssociatedOrdersId, x.OrderProcessesId });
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

            // Each row links one OrderRecord, by its AssociatedOrderRecordsId, to one
            // OrderProcess. The foreign keys are declared with the process first, but both still
            // cascade.
            migrationBuilder.CreateTable(
                name: "OrderProcessOrderRecord",
                columns: table => new
                {
                    AssociatedOrderRecordsId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    OrderProcessesId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // A duplicate record and process pair is rejected by this key, which leads
                    // with the record id.
                    table.PrimaryKey("PK_OrderProcessOrderRecord", x => new { x.AssociatedOrderRecordsId, x.OrderProcessesId });
                    table.ForeignKey(
                        name: "FK_OrderProcessOrderRecord_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrderProcessOrderRecord_OrderRecords_AssociatedOrderRecordsId",
                        column: x => x.AssociatedOrderRecordsId,
                        principalTable: "OrderRecords",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row links one OrderProcess to one Zone, by its ZoneRestrictionsId.
            migrationBuilder.CreateTable(
                name: "OrderProcessZone",
                columns: table => new
                {
                    OrderProcessesId = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ZoneRestrictionsId = table.Column<string>(type: "nvarchar(450)", nullable: false)
                },
                constraints: table =>
                {
                    // Unlike the other three tables, this key leads with OrderProcessesId. Its
                    // index therefore helps lookups of the zones for a given process.
                    table.PrimaryKey("PK_OrderProcessZone", x => new { x.OrderProcessesId, x.ZoneRestrictionsId });
                    table.ForeignKey(
                        name: "FK_OrderProcessZone_OrderProcesses_OrderProcessesId",
                        column: x => x.OrderProcessesId,
                        principalTable: "OrderProcesses",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a Zone removes only its link rows, and deleting an OrderProcess
                    // likewise clears its rows in all four tables.
                    table.ForeignKey(
                        name: "FK_OrderProcessZone_Zones_ZoneRestrictionsId",
                        column: x => x.ZoneRestrictionsId,
                        principalTable: "Zones",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }
    }
}
