/*
 * Rolls back this migration by reshaping the OrderLines, PickTicketLines and AppSettings tables
 * and restoring BundleId links to Kits. Steps run in dependency order: foreign keys are dropped
 * first, then the link table and indexes, then the added columns. After that it renames
 * ItemMasterId back to TargetItemMasterId and makes PickStatus required again. Finally it re-adds
 * nullable BundleId columns on four line tables, each with an index and a foreign key to Kits.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CYNOTIA.Mgr.Dom.Migrations
{
    /// <inheritdoc />
    public partial class Phase0bOrderLineTypes : Migration
    {
        /// <summary>
        /// EF Core calls Down when the database is migrated to a point before this migration, and
        /// applies the operations in the order written. Reordering them can make a drop fail while
        /// another object still depends on its column.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The three foreign keys go first because the indexes and columns dropped below sit
            // under them. Dropping those columns while the constraints still exist would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_OrderLines_ItemBomVersions_SourceItemBomVersionId",
                table: "OrderLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OrderLines_ItemMasters_ItemMasterId",
                table: "OrderLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PickTicketLines_ItemBomVersions_OriginatingItemBomVersionId",
                table: "PickTicketLines");

            // Removing the table removes every row it holds. Nothing here copies those links
            // anywhere, so the data is gone after rollback.
            migrationBuilder.DropTable(
                name: "ItemOrderLineWorkOrderLinks");

            migrationBuilder.DropIndex(
                name: "IX_PickTicketLines_OriginatingItemBomVersionId",
                table: "PickTicketLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderLines_FulfillmentTypeSnapshot",
                table: "OrderLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderLines_ItemMasterId",
                table: "OrderLines");

            migrationBuilder.DropIndex(
                name: "IX_OrderLines_SourceItemBomVersionId",
                table: "OrderLines");

            // Each dropped column loses its stored values. Applying the migration again recreates
            // the columns but cannot bring back what was in them.
            migrationBuilder.DropColumn(
                name: "IsBundleComponent",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "OriginatingItemBomVersionId",
                table: "PickTicketLines");

            migrationBuilder.DropColumn(
                name: "AmountDeltaCurrency",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "AmountDeltaMinorUnits",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "Description",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "FulfillmentTypeSnapshot",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "KitConfigurationId",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "OrderLineKind",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "RoutingAtomic",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "SourceItemBomVersionId",
                table: "OrderLines");

            migrationBuilder.DropColumn(
                name: "MaxBundleExpansionDepth",
                table: "AppSettings");

            // A rename keeps the existing key values, unlike a drop followed by an add. The index
            // and foreign key on the old name were removed above and are recreated under the new
            // name further down.
            migrationBuilder.RenameColumn(
                name: "ItemMasterId",
                table: "OrderLines",
                newName: "TargetItemMasterId");

            // PickStatus becomes a required int column again, with 0 as its column default.
            migrationBuilder.AlterColumn<int>(
                name: "PickStatus",
                table: "OrderLines",
                type: "int",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(int),
                oldType: "int",
                oldNullable: true);

            // BundleId comes back as nullable, so existing rows receive NULL and the column can be
            // added without a value. Earlier bundle assignments are not restored.
            migrationBuilder.AddColumn<int>(
                name: "BundleId",
                table: "OrderLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "BundleId",
                table: "PickTicketLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "BundleId",
                table: "OrderFulfillmentLines",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "BundleId",
                table: "OrderAssemblyLines",
                type: "int",
                nullable: true);

            // Each recreated foreign key column gets its own index before the constraints are
            // added, so lookups from Kits to the referencing lines stay indexed.
            migrationBuilder.CreateIndex(
                name: "IX_PickTicketLines_BundleId",
                table: "PickTicketLines",
                column: "BundleId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderLines_TargetItemMasterId",
                table: "OrderLines",
                column: "TargetItemMasterId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderLines_BundleId",
                table: "OrderLines",
                column: "BundleId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderFulfillmentLines_BundleId",
                table: "OrderFulfillmentLines",
                column: "BundleId");

            migrationBuilder.CreateIndex(
                name: "IX_OrderAssemblyLines_BundleId",
                table: "OrderAssemblyLines",
                column: "BundleId");

            // No onDelete is passed, so EF Core's default NoAction applies. A Kits row that is
            // still referenced by a line cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderAssemblyLines_Kits_BundleId",
                table: "OrderAssemblyLines",
                column: "BundleId",
                principalTable: "Kits",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_OrderFulfillmentLines_Kits_BundleId",
                table: "OrderFulfillmentLines",
                column: "BundleId",
                principalTable: "Kits",
                principalColumn: "Id");

            // This is the only restored key that cascades: deleting an ItemMasters row also
            // deletes the OrderLines that point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_OrderLines_ItemMasters_TargetItemMasterId",
                table: "OrderLines",
                column: "TargetItemMasterId",
                principalTable: "ItemMasters",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_OrderLines_Kits_BundleId",
                table: "OrderLines",
                column: "BundleId",
                principalTable: "Kits",
                principalColumn: "Id");

            // PickTicketLines gets the same non-cascading link to Kits as the other three line
            // tables.
            migrationBuilder.AddForeignKey(
                name: "FK_PickTicketLines_Kits_BundleId",
                table: "PickTicketLines",
                column: "BundleId",
                principalTable: "Kits",
                principalColumn: "Id");
        }
    }
}
