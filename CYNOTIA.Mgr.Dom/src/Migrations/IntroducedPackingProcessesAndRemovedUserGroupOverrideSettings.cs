/*
 * Changes an Entity Framework Core schema on SQL Server. Up removes two string columns from
 * OrderProcessesToUserGroups, creates a PackingProcesses table, and links both OrderProcesses and
 * OrderFulfillments to it through a nullable, indexed PackingProcessId foreign key. Down undoes
 * these steps in the opposite order: foreign keys go before the table they reference, and indexes
 * go before their columns. The two string columns then come back as nullable columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260427211624_IntroducedPackingProcessesAndRemovedUserGroupOverrideSettings")]
    public partial class IntroducedPackingProcessesAndRemovedUserGroupOverrideSettings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards the values they held, because nothing copies them
            // elsewhere before the drop.
            migrationBuilder.DropColumn(
                name: "PackingOverrideSettings",
                table: "OrderProcessesToUserGroups");

            migrationBuilder.DropColumn(
                name: "PickingOverrideSettings",
                table: "OrderProcessesToUserGroups");

            // The column is nullable, so existing rows gain it without a default value and start
            // out null, meaning they have no packing process.
            migrationBuilder.AddColumn<Guid>(
                name: "PackingProcessId",
                table: "OrderProcesses",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "PackingProcessId",
                table: "OrderFulfillments",
                type: "uniqueidentifier",
                nullable: true);

            // The table is created only after both referencing columns exist. The foreign keys
            // that tie them together are added at the end, once the principal table is in place.
            migrationBuilder.CreateTable(
                name: "PackingProcesses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Enabled = table.Column<bool>(type: "bit", nullable: false),
                    WorkPoolIdsAndQueueOrders = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DataCreated = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DataChanged = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // No database default is declared for Id, so every insert must supply the Guid
                    // itself.
                    table.PrimaryKey("PK_PackingProcesses", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_OrderProcesses_PackingProcessId",
                table: "OrderProcesses",
                column: "PackingProcessId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillments_PackingProcessId",
                table: "OrderFulfillments",
                column: "PackingProcessId");

            // With no onDelete argument, MigrationBuilder uses ReferentialAction.NoAction for this
            // key. This differs from the explicit Restrict on the OrderProcesses key below.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillments_PackingProcesses_PackingProcessId",
                table: "OrderFulfillments",
                column: "PackingProcessId",
                principalTable: "PackingProcesses",
                principalColumn: "Id");

            // Restrict makes deleting a PackingProcesses row fail while any OrderProcesses row
            // still points at it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderProcesses_PackingProcesses_PackingProcessId",
                table: "OrderProcesses",
                column: "PackingProcessId",
                principalTable: "PackingProcesses",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign keys are dropped first because SQL Server will not drop a table that a
            // foreign key constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillments_PackingProcesses_PackingProcessId",
                table: "OrderFulfillments");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderProcesses_PackingProcesses_PackingProcessId",
                table: "OrderProcesses");

            migrationBuilder.DropTable(
                name: "PackingProcesses");

            // Each index is removed before its column because SQL Server refuses to drop a column
            // that an index depends on.
            migrationBuilder.DropIndex(
                name: "IX_OrderProcesses_PackingProcessId",
                table: "OrderProcesses");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillments_PackingProcessId",
                table: "OrderFulfillments");

            migrationBuilder.DropColumn(
                name: "PackingProcessId",
                table: "OrderProcesses");

            migrationBuilder.DropColumn(
                name: "PackingProcessId",
                table: "OrderFulfillments");

            // Re-added as nullable, every existing row gets null here, so the values removed by Up
            // are not restored.
            migrationBuilder.AddColumn<string>(
                name: "PackingOverrideSettings",
                table: "OrderProcessesToUserGroups",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PickingOverrideSettings",
                table: "OrderProcessesToUserGroups",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
