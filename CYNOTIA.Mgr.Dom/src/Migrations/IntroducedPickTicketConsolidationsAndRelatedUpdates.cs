/*
 * Reverses the pick ticket consolidation schema when this EF Core migration is rolled back, using
 * SQL Server column types. It first removes the foreign keys that point into the consolidation
 * tables, plus the PickTicketLines link to ItemMasters. It then drops the four consolidation
 * tables and the indexes and columns that held consolidation links. Next it renames a
 * PackingProcesses column, adds line and association columns back to existing tables, and creates
 * five line, short and association tables, each before any table whose key points at it. It ends
 * by indexing those columns and wiring them up with foreign keys; the order matters because SQL
 * Server will not drop a referenced table or an indexed column.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class IntroducedPickTicketConsolidationsAndRelatedUpdates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys come off first because SQL Server rejects dropping a table while
            // another table's constraint still references it, so the DropTable calls below depend
            // on these eight removals having already run.
            migrationBuilder.DropForeignKey(
                name: "FK_AssemblyConsumptions_PickTicketConsolidationLines_AssemblyConsolidationLineId",
                table: "AssemblyConsumptions");

            migrationBuilder.DropForeignKey(
                name: "FK_LpnActivities_PickTicketConsolidationLines_PickTicketConsolidationLineId",
                table: "LpnActivities");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderAssemblies_PickTicketConsolidations_AssemblyConsolidationId",
                table: "OrderAssemblies");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillments_PickTicketConsolidations_FulfillableConsolidationId",
                table: "OrderFulfillments");

            migrationBuilder.DropForeignKey(
                name: "FK_Packs_PickTicketConsolidationLines_FulfillableConsolidationLineId",
                table: "Packs");

            // This key points at ItemMasters rather than at a consolidation table; it has to go
            // before the PickTicketLines.ItemMasterId column and its index are dropped further
            // down.
            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLines_ItemMasters_ItemMasterId",
                table: "PickTicketLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTickets_PickTicketConsolidations_PickTicketConsolidationId",
                table: "PickTickets");

            migrationBuilder.DropForeignKey(
                name: "FK_ShippingPackageItems_PickTicketConsolidationLines_FulfillableConsolidationLineId",
                table: "ShippingPackageItems");

            // With the inbound keys gone, the four consolidation tables can be dropped, and each
            // table's own constraints go with it. All rows they hold are discarded; nothing in
            // this method copies them anywhere else.
            migrationBuilder.DropTable(
                name: "PickTicketConsolidationLines");

            migrationBuilder.DropTable(
                name: "PickTicketConsolidationLineShortsPerformed");

            migrationBuilder.DropTable(
                name: "PickTicketConsolidations");

            migrationBuilder.DropTable(
                name: "PickTicketConsolidationLineShorts");

            // Indexes on the columns about to be dropped are removed first, because SQL Server
            // will not drop a column that an index still depends on.
            migrationBuilder.DropIndex(
                name: "IX_PickTicketLines_ItemMasterId",
                table: "PickTicketLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillments_FulfillableConsolidationId",
                table: "OrderFulfillments");

            migrationBuilder.DropIndex(
                name: "IX_OrderAssemblies_AssemblyConsolidationId",
                table: "OrderAssemblies");

            migrationBuilder.DropIndex(
                name: "IX_LpnActivities_PickTicketConsolidationLineId",
                table: "LpnActivities");

            migrationBuilder.DropIndex(
                name: "IX_ShippingPackageItems_FulfillableConsolidationLineId",
                table: "ShippingPackageItems");

            migrationBuilder.DropIndex(
                name: "IX_PickTickets_PickTicketConsolidationId",
                table: "PickTickets");

            migrationBuilder.DropIndex(
                name: "IX_Packs_FulfillableConsolidationLineId",
                table: "Packs");

            migrationBuilder.DropIndex(
                name: "IX_AssemblyConsumptions_AssemblyConsolidationLineId",
                table: "AssemblyConsumptions");

            // By this point none of these columns has an index or foreign key attached, which is
            // what lets the drops succeed. Each drop discards the consolidation link stored in
            // every row of that table.
            migrationBuilder.DropColumn(
                name: "ItemMasterId",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "ConsolidationShortId",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "FulfillableConsolidationId",
                table: "OrderFulfillments");

            migrationBuilder.DropColumn(
                name: "AssemblyConsolidationId",
                table: "OrderAssemblies");

            migrationBuilder.DropColumn(
                name: "PickTicketConsolidationLineId",
                table: "LpnActivities");

            migrationBuilder.DropColumn(
                name: "FulfillableConsolidationLineId",
                table: "ShippingPackageItems");

            migrationBuilder.DropColumn(
                name: "PickTicketConsolidationId",
                table: "PickTickets");

            migrationBuilder.DropColumn(
                name: "FulfillableConsolidationLineId",
                table: "Packs");

            migrationBuilder.DropColumn(
                name: "AssemblyConsolidationLineId",
                table: "AssemblyConsumptions");

            // A rename keeps each row's existing value, unlike a drop followed by an add, so
            // packing process settings carry over under the new column name.
            migrationBuilder.RenameColumn(
                name: "SinglePackagePerFulfillment",
                table: "PackingProcesses",
                newName: "SplitFulfillmentOnPackageClose");

            // Nullable columns are added as NULL for every existing row, so no default is needed.
            // Where a foreign key is added on one of them at the end of the method, NULL passes
            // its check.
            migrationBuilder.AddColumn<Guid>(
                name: "FulfillmentShortId",
                table: "PickTicketLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "TargetItemMasterId",
                table: "PickTicketLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "TargetLpnId",
                table: "PickTicketLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "OrderFulfillmentAssociationId",
                table: "OrderFulfillments",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "PackingProcessId",
                table: "OrderFulfillments",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "OrderAssemblyLineId",
                table: "LpnActivities",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "OrderFulfillmentLineId",
                table: "LpnActivities",
                type: "uniqueidentifier",
                nullable: true);

            // A non-nullable column needs a value for rows already in the table, so EF fills each
            // existing ShippingPackageItems row with the given default. The Packs and
            // AssemblyConsumptions columns below are added the same way.
            migrationBuilder.AddColumn<Guid>(
                name: "OrderFulfillmentLineId",
                table: "ShippingPackageItems",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "OrderFulfillmentAssociationId",
                table: "PickTickets",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "OrderFulfillmentLineId",
                table: "Packs",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            migrationBuilder.AddColumn<Guid>(
                name: "OrderAssemblyLineId",
                table: "AssemblyConsumptions",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // OrderAssemblyLines references only tables that this method does not create, so it
            // can be created first. LpnActivities and AssemblyConsumptions are linked to it at the
            // end of the method, once it exists.
            migrationBuilder.CreateTable(
                name: "OrderAssemblyLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeviceId = table.Column<int>(type: "int", nullable: true),
                    ItemMasterId = table.Column<int>(type: "int", nullable: false),
                    LotId = table.Column<int>(type: "int", nullable: true),
                    OrderAssemblyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PickTicketLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SerialId = table.Column<int>(type: "int", nullable: true),
                    Comment = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsAssembled = table.Column<bool>(type: "bit", nullable: false),
                    AssemblyDateUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    AssemblyProductionId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    UpdateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RecordVersion = table.Column<int>(type: "int", nullable: false),
                    ArchitectUsername = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AssemblyStartDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ShortReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsShorted = table.Column<bool>(type: "bit", nullable: false),
                    Quantity = table.Column<int>(type: "int", nullable: false),
                    AssemblyArchitectUserId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    AssemblyArchitectUsername = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderAssemblyLines", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_AssemblyProductions_AssemblyProductionId",
                        column: x => x.AssemblyProductionId,
                        principalTable: "AssemblyProductions",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_Devices_DeviceId",
                        column: x => x.DeviceId,
                        principalTable: "Devices",
                        principalColumn: "Id");
                    // Cascade here means deleting an item master also deletes its assembly lines.
                    // Keys without onDelete use NoAction, so deleting, for example, a Lot fails
                    // while any assembly line still points at it.
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_ItemMasters_ItemMasterId",
                        column: x => x.ItemMasterId,
                        principalTable: "ItemMasters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_Lots_LotId",
                        column: x => x.LotId,
                        principalTable: "Lots",
                        principalColumn: "Id");
                    // Deleting an order assembly removes its lines too. Through the
                    // AssemblyConsumptions key added at the end, it also removes the consumptions
                    // tied to those lines.
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_OrderAssemblies_OrderAssemblyId",
                        column: x => x.OrderAssemblyId,
                        principalTable: "OrderAssemblies",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction: a PickTicketLine cannot be deleted while an assembly line refers
                    // to it.
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_PickTicketLines_PickTicketLineId",
                        column: x => x.PickTicketLineId,
                        principalTable: "PickTicketLines",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderAssemblyLines_Serials_SerialId",
                        column: x => x.SerialId,
                        principalTable: "Serials",
                        principalColumn: "Id");
                });

            // Each association row hangs off one OrderFulfillment and is deleted with it.
            // PickTickets point back to it through the OrderFulfillmentAssociationId column added
            // above.
            migrationBuilder.CreateTable(
                name: "OrderFulfillmentAssociations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OrderFulfillmentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LockedWhenPicked = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ArchitectUsername = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    RecordVersion = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFulfillmentAssociations", x => x.Id);
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentAssociations_OrderFulfillments_OrderFulfillmentId",
                        column: x => x.OrderFulfillmentId,
                        principalTable: "OrderFulfillments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This table is created before OrderFulfillmentLines and
            // OrderFulfillmentLineShortsPerformed because both declare foreign keys to it in their
            // own CreateTable calls, and SQL Server requires the principal table to exist at that
            // moment.
            migrationBuilder.CreateTable(
                name: "OrderFulfillmentLineShorts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PickTicketLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UpdateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFulfillmentLineShorts", x => x.Id);
                    // With no onDelete, a PickTicketLine that has a short recorded cannot be
                    // deleted until the short row is removed.
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLineShorts_PickTicketLines_PickTicketLineId",
                        column: x => x.PickTicketLineId,
                        principalTable: "PickTicketLines",
                        principalColumn: "Id");
                });

            // ShortId is nullable, so a fulfillment line only links to a short when one exists.
            // MoveType and SpokenLanguage are capped at 7 characters, so SQL Server rejects longer
            // values on insert or update.
            migrationBuilder.CreateTable(
                name: "OrderFulfillmentLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CurrentCartId = table.Column<int>(type: "int", nullable: true),
                    DeviceId = table.Column<int>(type: "int", nullable: true),
                    ItemMasterId = table.Column<int>(type: "int", nullable: false),
                    LotId = table.Column<int>(type: "int", nullable: true),
                    OrderFulfillmentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PickTicketLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PreviousCartId = table.Column<int>(type: "int", nullable: true),
                    SerialId = table.Column<int>(type: "int", nullable: true),
                    ShortId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    MoveType = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: true),
                    MoveStarted = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SelectedSpokenLanguage = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SpokenLanguage = table.Column<string>(type: "nvarchar(7)", maxLength: 7, nullable: true),
                    NewPickTicketTypeSelected = table.Column<bool>(type: "bit", nullable: false),
                    MoveOperator = table.Column<int>(type: "int", nullable: false),
                    ArchitectUserId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ArchitectUsername = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Short_Sorted = table.Column<bool>(type: "bit", nullable: false),
                    Short_CycleCountRequestId = table.Column<int>(type: "int", nullable: false),
                    Short_Created = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    MoveCompleted = table.Column<DateTime>(type: "datetime2", nullable: true),
                    UpdateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFulfillmentLines", x => x.Id);
                    // CurrentCartId and PreviousCartId both point at Carts, and both use NoAction.
                    // Two cascading keys from one table to the same principal would be refused by
                    // SQL Server as multiple cascade paths.
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_Carts_CurrentCartId",
                        column: x => x.CurrentCartId,
                        principalTable: "Carts",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_Carts_PreviousCartId",
                        column: x => x.PreviousCartId,
                        principalTable: "Carts",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_Devices_DeviceId",
                        column: x => x.DeviceId,
                        principalTable: "Devices",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_ItemMasters_ItemMasterId",
                        column: x => x.ItemMasterId,
                        principalTable: "ItemMasters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_Lots_LotId",
                        column: x => x.LotId,
                        principalTable: "Lots",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_OrderFulfillmentLineShorts_ShortId",
                        column: x => x.ShortId,
                        principalTable: "OrderFulfillmentLineShorts",
                        principalColumn: "Id");
                    // Deleting an OrderFulfillment deletes its lines. Packs cascade from those
                    // lines through the key added at the end, so one fulfillment delete can reach
                    // down to its packs.
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_OrderFulfillments_OrderFulfillmentId",
                        column: x => x.OrderFulfillmentId,
                        principalTable: "OrderFulfillments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction: pick ticket lines referenced by fulfillment lines cannot be
                    // deleted first.
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_PickTicketLines_PickTicketLineId",
                        column: x => x.PickTicketLineId,
                        principalTable: "PickTicketLines",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLines_Serials_SerialId",
                        column: x => x.SerialId,
                        principalTable: "Serials",
                        principalColumn: "Id");
                });

            // Each performed-short row belongs to one short and optionally to the user in UserId.
            migrationBuilder.CreateTable(
                name: "OrderFulfillmentLineShortsPerformed",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ShortId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserId = table.Column<int>(type: "int", nullable: true),
                    CreateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<int>(type: "int", nullable: false),
                    UpdatedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UpdateDateUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OrderFulfillmentLineShortsPerformed", x => x.Id);
                    // Deleting a short removes its performed rows as well. The NoAction key on
                    // OrderFulfillmentLines.ShortId still blocks that delete while any fulfillment
                    // line references the short.
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLineShortsPerformed_OrderFulfillmentLineShorts_ShortId",
                        column: x => x.ShortId,
                        principalTable: "OrderFulfillmentLineShorts",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // UserId is nullable, so a performed-short row may exist without a user, and a
                    // user referenced here cannot be deleted.
                    table.ForeignKey(
                        name: "FK_OrderFulfillmentLineShortsPerformed_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id");
                });

            // Each foreign key column gets a plain index, so joins on it, and the constraint check
            // made when a principal row is deleted, can seek instead of scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_TargetItemMasterId",
                table: "PickTicketLines",
                column: "TargetItemMasterId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_TargetLpnId",
                table: "PickTicketLines",
                column: "TargetLpnId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillments_PackingProcessId",
                table: "OrderFulfillments",
                column: "PackingProcessId");

            // SQL Server treats NULLs as equal in a unique index, so without the filter only one
            // LpnActivities row could leave this column empty. With the filter, any number of rows
            // may hold NULL, but two rows with the same OrderAssemblyLineId are rejected, so each
            // assembly line links to at most one LPN activity.
            migrationBuilder.CreateIndex(
                name: "IX_LpnActivities_OrderAssemblyLineId",
                table: "LpnActivities",
                column: "OrderAssemblyLineId",
                unique: true,
                filter: "[OrderAssemblyLineId] IS NOT NULL");

            // The same filtered uniqueness applies to fulfillment lines: each one links to at most
            // one LPN activity, independently of the assembly line column on the same row.
            migrationBuilder.CreateIndex(
                name: "IX_LpnActivities_OrderFulfillmentLineId",
                table: "LpnActivities",
                column: "OrderFulfillmentLineId",
                unique: true,
                filter: "[OrderFulfillmentLineId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_ShippingPackageItems_OrderFulfillmentLineId",
                table: "ShippingPackageItems",
                column: "OrderFulfillmentLineId");

            migrationBuilder.CreateIndex(
                name: "IX_PickTickets_OrderFulfillmentAssociationId",
                table: "PickTickets",
                column: "OrderFulfillmentAssociationId");

            migrationBuilder.CreateIndex(
                name: "IX_Packs_OrderFulfillmentLineId",
                table: "Packs",
                column: "OrderFulfillmentLineId");

            migrationBuilder.CreateIndex(
                name: "IX_AssemblyConsumptions_OrderAssemblyLineId",
                table: "AssemblyConsumptions",
                column: "OrderAssemblyLineId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_AssemblyProductionId",
                table: "OrderAssemblyLines",
                column: "AssemblyProductionId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_DeviceId",
                table: "OrderAssemblyLines",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_ItemMasterId",
                table: "OrderAssemblyLines",
                column: "ItemMasterId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_LotId",
                table: "OrderAssemblyLines",
                column: "LotId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_OrderAssemblyId",
                table: "OrderAssemblyLines",
                column: "OrderAssemblyId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_PickTicketLineId",
                table: "OrderAssemblyLines",
                column: "PickTicketLineId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_SerialId",
                table: "OrderAssemblyLines",
                column: "SerialId");

            // The unique index allows at most one association per order fulfillment. With the
            // cascade key above, deleting the fulfillment removes that association.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentAssociations_OrderFulfillmentId",
                table: "OrderFulfillmentAssociations",
                column: "OrderFulfillmentId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_CurrentCartId",
                table: "OrderFulfillmentLines",
                column: "CurrentCartId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_DeviceId",
                table: "OrderFulfillmentLines",
                column: "DeviceId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_ItemMasterId",
                table: "OrderFulfillmentLines",
                column: "ItemMasterId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_LotId",
                table: "OrderFulfillmentLines",
                column: "LotId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_OrderFulfillmentId",
                table: "OrderFulfillmentLines",
                column: "OrderFulfillmentId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_PickTicketLineId",
                table: "OrderFulfillmentLines",
                column: "PickTicketLineId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_PreviousCartId",
                table: "OrderFulfillmentLines",
                column: "PreviousCartId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_SerialId",
                table: "OrderFulfillmentLines",
                column: "SerialId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_ShortId",
                table: "OrderFulfillmentLines",
                column: "ShortId");

            // Each pick ticket line can have at most one short record. No filter is needed because
            // PickTicketLineId is non-nullable.
            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShorts_PickTicketLineId",
                table: "OrderFulfillmentLineShorts",
                column: "PickTicketLineId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShortsPerformed_ShortId",
                table: "OrderFulfillmentLineShortsPerformed",
                column: "ShortId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLineShortsPerformed_UserId",
                table: "OrderFulfillmentLineShortsPerformed",
                column: "UserId");

            // These keys come last because their principal tables were only created above. Cascade
            // means deleting an assembly line removes its consumptions.
            migrationBuilder.AddForeignKey(
                name: "FK_AssemblyConsumptions_OrderAssemblyLines_OrderAssemblyLineId",
                table: "AssemblyConsumptions",
                column: "OrderAssemblyLineId",
                principalTable: "OrderAssemblyLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Both LpnActivities keys use NoAction, so an assembly or fulfillment line with a
            // linked LPN activity cannot be deleted until that link is cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_LpnActivities_OrderAssemblyLines_OrderAssemblyLineId",
                table: "LpnActivities",
                column: "OrderAssemblyLineId",
                principalTable: "OrderAssemblyLines",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_LpnActivities_OrderFulfillmentLines_OrderFulfillmentLineId",
                table: "LpnActivities",
                column: "OrderFulfillmentLineId",
                principalTable: "OrderFulfillmentLines",
                principalColumn: "Id");

            // NoAction: a packing process that any fulfillment still references cannot be deleted.
            // The index on PackingProcessId added above serves this check.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillments_PackingProcesses_PackingProcessId",
                table: "OrderFulfillments",
                column: "PackingProcessId",
                principalTable: "PackingProcesses",
                principalColumn: "Id");

            // Packs cascade from fulfillment lines. Combined with the OrderFulfillments to
            // OrderFulfillmentLines cascade, deleting a fulfillment deletes its lines and then
            // their packs.
            migrationBuilder.AddForeignKey(
                name: "FK_Packs_OrderFulfillmentLines_OrderFulfillmentLineId",
                table: "Packs",
                column: "OrderFulfillmentLineId",
                principalTable: "OrderFulfillmentLines",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The target item master and target LPN links on pick ticket lines are optional and
            // use NoAction, so a referenced item master or LPN cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_ItemMasters_TargetItemMasterId",
                table: "PickTicketLines",
                column: "TargetItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_Lpns_TargetLpnId",
                table: "PickTicketLines",
                column: "TargetLpnId",
                principalTable: "Lpns",
                principalColumn: "Id");

            // The index on this column is not unique, so several pick tickets may share one
            // association.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTickets_OrderFulfillmentAssociations_OrderFulfillmentAssociationId",
                table: "PickTickets",
                column: "OrderFulfillmentAssociationId",
                principalTable: "OrderFulfillmentAssociations",
                principalColumn: "Id");

            // Unlike Packs, ShippingPackageItems uses NoAction. A fulfillment line that has
            // shipping package items cannot be deleted, and that also makes a cascading delete
            // from OrderFulfillments fail when it reaches such a line.
            migrationBuilder.AddForeignKey(
                name: "FK_ShippingPackageItems_OrderFulfillmentLines_OrderFulfillmentLineId",
                table: "ShippingPackageItems",
                column: "OrderFulfillmentLineId",
                principalTable: "OrderFulfillmentLines",
                principalColumn: "Id");
        }
    }
}
