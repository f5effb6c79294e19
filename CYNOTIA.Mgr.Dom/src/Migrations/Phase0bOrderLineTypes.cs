/*
 * Reshapes order, fulfillment, assembly and pick-ticket lines in one Up step on SQL Server. It
 * first drops the Bundle foreign keys, indexes and columns and the foreign key on
 * TargetItemMasterId. It then renames that column and adds typed line columns, a nullable
 * PickStatus and an AppSettings depth limit. A raw UPDATE backfills existing rows before the new
 * link table, indexes and foreign keys are created. The order matters: each constraint and index
 * is removed before the column it covers, and the backfill runs only after OrderLineKind and the
 * renamed ItemMasterId exist.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CYNOTIA.Mgr.Dom;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ManagerContext))]
    [Migration("20260515005330_Phase0bOrderLineTypes")]
    public partial class Phase0bOrderLineTypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All Bundle-related foreign keys are dropped before their indexes and columns, since
            // SQL Server refuses to drop a column that a constraint or index still depends on.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderAssemblyLines_Kits_BundleId",
                table: "OrderAssemblyLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderFulfillmentLines_Kits_BundleId",
                table: "OrderFulfillmentLines");

            // This key is dropped only because its column is renamed below; it returns under the
            // new name as FK_OrderLines_ItemMasters_ItemMasterId, again with Restrict.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderLines_ItemMasters_TargetItemMasterId",
                table: "OrderLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderLines_Kits_BundleId",
                table: "OrderLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLines_Kits_BundleId",
                table: "PickTicketLines");

            // Each BundleId index must go before the DropColumn calls further down, or those drops
            // fail.
            migrationBuilder.DropIndex(
                name: "IX_PickTicketLines_BundleId",
                table: "PickTicketLines");

            // Recreated after the rename as IX_OrderLines_ItemMasterId, so lookups by item master
            // stay indexed.
            migrationBuilder.DropIndex(
                name: "IX_OrderLines_TargetItemMasterId",
                table: "OrderLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderLines_BundleId",
                table: "OrderLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderFulfillmentLines_BundleId",
                table: "OrderFulfillmentLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderAssemblyLines_BundleId",
                table: "OrderAssemblyLines");

            // ─── Drop deprecated Bundle FK columns ────────────────────────────────
            migrationBuilder.DropColumn(name: "BundleId", table: "PickTicketLines");
            // The other BundleId columns go the same way; any data they held is lost with them.
            migrationBuilder.DropColumn(name: "BundleId", table: "OrderFulfillmentLines");
            migrationBuilder.DropColumn(name: "BundleId", table: "OrderAssemblyLines");
            migrationBuilder.DropColumn(name: "BundleId", table: "OrderLines");

            // ─── OrderLine: rename TargetItemMasterId → ItemMasterId + add typed envelope ─
            migrationBuilder.RenameColumn(
                name: "TargetItemMasterId",
                table: "OrderLines",
                newName: "ItemMasterId");

            // The default of 0 puts every existing row into kind 0, which is exactly the set the
            // backfill UPDATE later selects.
            migrationBuilder.AddColumn<int>(
                name: "OrderLineKind",
                table: "OrderLines",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Only nullability changes here; existing PickStatus values stay, and new rows may now
            // leave it unset.
            migrationBuilder.AlterColumn<int>(
                name: "PickStatus",
                table: "OrderLines",
                type: "int",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "int");

            // Non-nullable with default false, so every pick ticket line already stored counts as
            // not a bundle component.
            migrationBuilder.AddColumn<bool>(
                name: "IsBundleComponent",
                table: "PickTicketLines",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing pick ticket lines need no value; the NoAction foreign key
            // added last refers to it.
            migrationBuilder.AddColumn<Guid>(
                name: "OriginatingItemBomVersionId",
                table: "PickTicketLines",
                type: "uniqueidentifier",
                nullable: true);

            // New nullable primitive columns (no FK defaults)
            migrationBuilder.AddColumn<string>(
                name: "AmountDeltaCurrency",
                table: "OrderLines",
                type: "nvarchar(3)",
                maxLength: 3,
                nullable: true);

            // Stored alongside AmountDeltaCurrency, whose code is at most 3 characters; both are
            // nullable, so a line may carry no amount delta at all.
            migrationBuilder.AddColumn<long>(
                name: "AmountDeltaMinorUnits",
                table: "OrderLines",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "OrderLines",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true);

            // The backfill fills this only for kind 0 rows whose ItemMasterId matches an
            // ItemMasters row. Because the join is inner, a line without such a match keeps null
            // here and in RoutingAtomic.
            migrationBuilder.AddColumn<int>(
                name: "FulfillmentTypeSnapshot",
                table: "OrderLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "KitConfigurationId",
                table: "OrderLines",
                type: "uniqueidentifier",
                nullable: true);

            // Nullable bit; the backfill sets it to 1 on the kind 0 rows it updates, and other
            // rows stay null.
            migrationBuilder.AddColumn<bool>(
                name: "RoutingAtomic",
                table: "OrderLines",
                type: "bit",
                nullable: true);

            // Gets a Restrict foreign key to ItemBomVersions and its own index further down.
            migrationBuilder.AddColumn<Guid>(
                name: "SourceItemBomVersionId",
                table: "OrderLines",
                type: "uniqueidentifier",
                nullable: true);

            // Settings element
            migrationBuilder.AddColumn<int>(
                name: "MaxBundleExpansionDepth",
                table: "AppSettings",
                type: "int",
                nullable: false,
                defaultValue: 8);

            // ─── Data migration: backfill Product-line semantics on existing rows ──
            // Existing rows of kind 0 get their fulfillment-type snapshot from the
            // joined ItemMaster and are flagged as atomic for routing.
            migrationBuilder.Sql(@"
                UPDATE ol
                SET FulfillmentTypeSnapshot = im.FulfillmentType,
                    RoutingAtomic = 1
                FROM OrderLines ol
                INNER JOIN ItemMasters im ON im.Id = ol.ItemMasterId
                WHERE ol.OrderLineKind = 0;
            ");

            // Each row links one order line to one row of the Orders table under a tenant, with
            // creation and modification timestamps.
            migrationBuilder.CreateTable(
                name: "ItemOrderLineWorkOrderLinks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    WorkOrderId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ItemOrderLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TenantId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ModifiedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // Id alone is the key; the two unique indexes below keep each side from
                    // appearing twice.
                    table.PrimaryKey("PK_ItemOrderLineWorkOrderLinks", x => x.Id);
                    // Cascade on this side means deleting an order line also removes its link row.
                    table.ForeignKey(
                        name: "FK_ItemOrderLineWorkOrderLinks_OrderLines_ItemOrderLineId",
                        column: x => x.ItemOrderLineId,
                        principalTable: "OrderLines",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict on the WorkOrder side: an Order with live links cannot be hard-deleted.
                    table.ForeignKey(
                        name: "FK_ItemOrderLineWorkOrderLinks_Orders_WorkOrderId",
                        column: x => x.WorkOrderId,
                        principalTable: "Orders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Supports the NoAction foreign key on this column and lookups of pick lines by
            // originating BOM version.
            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_OriginatingItemBomVersionId",
                table: "PickTicketLines",
                column: "OriginatingItemBomVersionId");

            // Lets queries filter order lines by the snapshotted fulfillment type without scanning
            // the table.
            migrationBuilder.CreateIndex(
                name: "IX_OrderLines_FulfillmentTypeSnapshot",
                table: "OrderLines",
                column: "FulfillmentTypeSnapshot");

            migrationBuilder.CreateIndex(
                name: "IX_OrderLines_ItemMasterId",
                table: "OrderLines",
                column: "ItemMasterId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderLines_SourceItemBomVersionId",
                table: "OrderLines",
                column: "SourceItemBomVersionId");

            // Enforces "one bidirectional link per child OrderLine" at the DB level.
            migrationBuilder.CreateIndex(
                name: "IX_ItemOrderLineWorkOrderLinks_ItemOrderLineId",
                table: "ItemOrderLineWorkOrderLinks",
                column: "ItemOrderLineId",
                unique: true);

            // Unique like the ItemOrderLineId index, so the pairing is one-to-one: a work order
            // can sit in at most one link row.
            migrationBuilder.CreateIndex(
                name: "IX_ItemOrderLineWorkOrderLinks_WorkOrderId",
                table: "ItemOrderLineWorkOrderLinks",
                column: "WorkOrderId",
                unique: true);

            // With Restrict, an ItemBomVersions row still named by an order line cannot be deleted
            // until that line points elsewhere or is removed.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderLines_ItemBomVersions_SourceItemBomVersionId",
                table: "OrderLines",
                column: "SourceItemBomVersionId",
                principalTable: "ItemBomVersions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Same rule for item masters: a referenced ItemMasters row cannot be deleted while
            // order lines point at it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderLines_ItemMasters_ItemMasterId",
                table: "OrderLines",
                column: "ItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // NoAction also leaves the delete to fail at the database when a pick ticket line
            // still refers to the BOM version.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_ItemBomVersions_OriginatingItemBomVersionId",
                table: "PickTicketLines",
                column: "OriginatingItemBomVersionId",
                principalTable: "ItemBomVersions",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
